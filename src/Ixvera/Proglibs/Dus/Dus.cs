using System;
using System.Runtime.CompilerServices;

namespace Ixvera.Proglibs.Dus {
  /// <summary>
  /// Tracing and assertions, compiled into the module so that each line carries its name. Lines go
  /// to standard error.
  /// </summary>
  internal static class Dus {
    public static void Trace2(string message = null, [CallerMemberName] string caller = "") {
      Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {Defines.ModuleName} [{Environment.CurrentManagedThreadId}] {caller} {message}");
    }

    /// <summary>
    /// Writes the message when the condition is false, and goes on.
    /// </summary>
    public static void Assert(bool condition, string message, [CallerMemberName] string caller = "") {
      if (!condition) {
        Trace2("Assertion failed: " + message, caller);
      }
    }
  }
}
