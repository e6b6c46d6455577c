/*
 * Each test writes a tab-separated adapters file whose path is published in DOT3_ADAPTERS, then
 * reads states back through ICosan subscriptions or through NetshWrapper. A rewritten file only
 * shows up at the next poll, so tests force a poll with ChangeNetworkAddress. Recorder queues
 * every reported state so that assertions can wait with a deadline. Each instance gets its own
 * temp file and a newly started module from ModuleTests.StartCosan, and deletes the file on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ixvera.Ctlrsvc.Cosan;
using Ixvera.IFace.Cosani;
using Xunit;

namespace Cosan.Tests {
  /// <summary>
  /// Drives the stand-ins of stubs/ through the adapters file; the tests of this class run one at a time.
  /// </summary>
  public class AdapterTests : IDisposable {
    /// <summary>
    /// GetTempFileName creates an empty file, so the path exists before the first write.
    /// </summary>
    private readonly string mAdapters = Path.GetTempFileName();
    private readonly ICosan mCosan = ModuleTests.StartCosan();

    [DllImport("libc", CharSet = CharSet.Ansi)]
    private static extern int setenv(string name, string value, int overwrite);

    public AdapterTests() {
      // Both are needed: netsh gets the managed environment, dot3api reads the native one.
      Environment.SetEnvironmentVariable("DOT3_ADAPTERS", mAdapters);
      // Overwrite 1 replaces any value set by an earlier instance.
      setenv("DOT3_ADAPTERS", mAdapters, 1);
    }

    public void Dispose() {
      File.Delete(mAdapters);
    }

    /// <summary>
    /// Each tuple becomes one line of the form guid, state and status, separated by tabs.
    /// </summary>
    private void WriteAdapters(params (Guid guid, int state, string status)[] adapters) {
      // Replaced whole, so that a poll never reads a half-written file.
      File.WriteAllLines(mAdapters + ".new", adapters.Select(a => $"{a.guid}\t{a.state}\t{a.status}"));
      // Moving with overwrite true swaps the new file in with a single rename.
      File.Move(mAdapters + ".new", mAdapters, true);
    }

    /// <summary>
    /// A network address change makes every monitor poll at once, instead of after 60 s.
    /// </summary>
    private static void ChangeNetworkAddress() {
      // Adding and then deleting the address leaves lo as it was, and WaitForExit makes both
      // changes finish before the test starts waiting.
      foreach (string verb in new[] { "add", "del" }) {
        Process.Start("ip", $"addr {verb} 127.0.0.213/8 dev lo").WaitForExit();
      }
    }

    private sealed class Recorder : INetworkStatusNotifications {
      private readonly BlockingCollection<NetworkState> mStates = new BlockingCollection<NetworkState>();

      public void StateChanged(NetworkState state) {
        mStates.Add(state);
      }

      public bool Hears(NetworkState expected, int milliseconds = 5000) {
        var clock = Stopwatch.StartNew();
        // The remaining time is recomputed on each pass and clamped at 0, so the deadline holds
        // across several takes. For example, with 5000 ms and 4200 ms elapsed, the next take waits
        // at most 800 ms. States other than the expected one are discarded.
        while (mStates.TryTake(out NetworkState state, Math.Max(0, milliseconds - (int) clock.ElapsedMilliseconds))) {
          if (state == expected) {
            return true;
          }
        }
        return false;
      }

      public bool HearsAnything(int milliseconds) {
        // Queued states are drained first, so only states that arrive within the window count.
        while (mStates.TryTake(out _)) {
        }
        return mStates.TryTake(out _, milliseconds);
      }
    }

    [Fact]
    public void WatchReportsEachTransitionUntilUnsubscribed() {
      Guid adapter = Guid.NewGuid();
      var observer = new Recorder();
      WriteAdapters((adapter, 4, "Attempting to authenticate"));
      mCosan.SubscribeNetworkAdapterState(adapter.ToString(), observer);

      ChangeNetworkAddress();
      // The forced poll delivers the first state without waiting for the regular interval.
      Assert.True(observer.Hears(NetworkState.Authenticating));

      // No address change now: Authenticating polls every second.
      WriteAdapters((adapter, 5, "Connected. Authentication succeeded."));
      // 2500 ms leaves room for more than two one-second polls.
      Assert.True(observer.Hears(NetworkState.Authenticated, 2500));

      mCosan.UnsubscribeNetworkAdapterState(observer);
      WriteAdapters((adapter, 3, ""));
      ChangeNetworkAddress();
      // Even a forced poll after unsubscribing must not reach the observer.
      Assert.False(observer.HearsAnything(1500));
    }

    [Fact]
    public void NetshStatusesMapToStates() {
      var expected = new Dictionary<string, NetworkState> {
        ["Connected. Authentication succeeded."] = NetworkState.Authenticated,
        ["Connected. 802.1X authentication not enabled"] = NetworkState.NoAuthentication,
        ["Connected. Authentication failed."] = NetworkState.ConnectedAuthenticationFailed,
        ["Connected. Network does not support authentication."] = NetworkState.NoAuthenticator,
        ["Network cable unplugged"] = NetworkState.CableUnplugged,
        ["Connection blocked. Authentication failed."] = NetworkState.AuthenticationFailed,
        ["Attempting to authenticate"] = NetworkState.Authenticating,
        ["Not enabled"] = NetworkState.NotEnabled,
        ["Something else"] = NetworkState.NotEnabled
      };
      var adapters = expected.Keys.ToDictionary(status => status, _ => Guid.NewGuid());
      // Every adapter gets the same state code, so only the status text differs between them.
      WriteAdapters(adapters.Select(a => (a.Value, 5, a.Key)).ToArray());

      foreach (var (status, state) in expected) {
        Assert.Equal(state, NetshWrapper.GetNetworkConnectionStatus(adapters[status]));
      }
      // A GUID that is missing from the file also maps to NotEnabled.
      Assert.Equal(NetworkState.NotEnabled, NetshWrapper.GetNetworkConnectionStatus(Guid.NewGuid()));
    }

    [Fact]
    public void Dot3StatesMapWithoutNetsh() {
      // The netsh status says otherwise, so a state heard here came from dot3api alone.
      var expected = new Dictionary<int, NetworkState> {
        [2] = NetworkState.NoAuthentication,
        [3] = NetworkState.CableUnplugged,
        [6] = NetworkState.AuthenticationFailed,
        [7] = NetworkState.AuthenticationFailed
      };
      // Each state code gets its own adapter GUID and its own Recorder.
      var adapters = expected.Keys.ToDictionary(state => state, _ => (guid: Guid.NewGuid(), observer: new Recorder()));
      WriteAdapters(adapters.Select(a => (a.Value.guid, a.Key, "Connected. Authentication succeeded.")).ToArray());
      foreach (var (guid, observer) in adapters.Values) {
        mCosan.SubscribeNetworkAdapterState(guid.ToString(), observer);
      }
      try {
        ChangeNetworkAddress();
        foreach (var (state, adapter) in adapters) {
          Assert.True(adapter.observer.Hears(expected[state]), $"state {state}");
        }

        // Writing one line drops the other adapters from the file; only code 3's observer is
        // checked afterwards.
        WriteAdapters((adapters[3].guid, 1, "Connected. Authentication succeeded."));
        ChangeNetworkAddress();
        Assert.True(adapters[3].observer.Hears(NetworkState.NotEnabled));
      } finally {
        // Unsubscribing in finally keeps a failed assertion from leaving subscriptions behind.
        foreach (var (_, observer) in adapters.Values) {
          mCosan.UnsubscribeNetworkAdapterState(observer);
        }
      }
    }

    [Fact]
    public void SubscribeAndUnsubscribeRefuseWhatTheyCannotDo() {
      var observer = new Recorder();
      Assert.Throws<FormatException>(() => mCosan.SubscribeNetworkAdapterState("not-a-guid", observer));

      mCosan.SubscribeNetworkAdapterState(Guid.NewGuid().ToString(), observer);
      try {
        // A second subscription with the same observer is refused even for a different adapter.
        Assert.Throws<ArgumentException>(() => mCosan.SubscribeNetworkAdapterState(Guid.NewGuid().ToString(), observer));
      } finally {
        mCosan.UnsubscribeNetworkAdapterState(observer);
      }

      var errors = new StringWriter();
      TextWriter standardError = Console.Error;
      // Dus writes to Console.Error when it is called, so the redirect captures its assertion
      // line.
      Console.SetError(errors);
      try {
        Assert.Throws<KeyNotFoundException>(() => mCosan.UnsubscribeNetworkAdapterState(new Recorder()));
      } finally {
        Console.SetError(standardError);
      }
      // The assertion only writes its line, and the unsubscribe still goes on to throw
      // KeyNotFoundException.
      Assert.Contains("Assertion failed: Not subscribed", errors.ToString());
    }
  }
}
