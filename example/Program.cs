/*
 * Command-line driver that starts the COSAN module in-process, fetches the ICosan from
 * CosanConnector and runs one verb against it. GetServer returns whatever was last registered, so
 * the module is started first. Certificate verbs read each named file as text and pass it on
 * unchanged, so files must already hold base64 DER. Exit code is 2 for bad usage, 1 for any
 * exception and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using Ixvera.Ctlrsvc.Cosan;
using Ixvera.IFace.Cosani;

namespace Example {
  /// <summary>
  /// Plays the controller service's part: starts the module, then one caller's verb.
  /// </summary>
  internal static class Program {
    private const string Usage = "usage: propagate FILE... | remove FILE... | validate FILE CHECK_REVOCATION TIMEOUT_SECS CHECK_TIME | watch GUID";

    private static int Main(string[] args) {
      // Validate needs exactly five arguments (verb, file and three parsed values), and every
      // other verb needs at least one operand.
      if (args.Length < 2 || (args[0] == "validate" && args.Length != 5)) {
        Console.Error.WriteLine(Usage);
        return 2;
      }
      var module = new CosanModule();
      module.Start();
      ICosan cosan = CosanConnector.GetServer();
      try {
        ICertificateToolsServiceProvider tools = cosan.GetCertificateToolsServiceProvider();
        switch (args[0]) {
          case "propagate":
            tools.PropagateCertificatesToProcessUser(args.Skip(1).Select(File.ReadAllText).ToList());
            break;
          case "remove":
            tools.RemovePropagatedCertificatesFromProcessUser(args.Skip(1).Select(File.ReadAllText).ToList());
            break;
          case "validate":
            ValidateCertificateResult result = tools.ValidateCertificate(
              File.ReadAllText(args[1]), bool.Parse(args[2]), int.Parse(args[3]), bool.Parse(args[4]));
            Console.WriteLine($"ChainValid: {result.ChainValid}");
            Console.WriteLine($"TimeValid: {result.TimeValid}");
            break;
          case "watch":
            var observer = new PrintingObserver();
            cosan.SubscribeNetworkAdapterState(args[1], observer);
            // The subscription stays active until a line is read from standard input, and the
            // observer prints each state meanwhile.
            Console.ReadLine();
            cosan.UnsubscribeNetworkAdapterState(observer);
            break;
          default:
            Console.Error.WriteLine(Usage);
            return 2;
        }
      } catch (Exception e) {
        // Line endings become spaces so that every error stays on one line.
        Console.Error.WriteLine($"error: {e.Message.ReplaceLineEndings(" ")}");
        return 1;
      }
      return 0;
    }

    private sealed class PrintingObserver : INetworkStatusNotifications {
      public void StateChanged(NetworkState state) {
        Console.WriteLine(state);
      }
    }
  }
}
