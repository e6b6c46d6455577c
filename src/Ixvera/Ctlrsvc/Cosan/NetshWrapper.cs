/*
 * Finds one LAN adapter's connection state by running netsh lan show interfaces. It locates the
 * adapter's GUID line in the output and maps the State text that follows to a NetworkState. An
 * adapter that is not found, or state text that is not recognised, is traced and reported as
 * NotEnabled.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Ixvera.IFace.Cosani;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Ctlrsvc.Cosan {
  internal class NetshWrapper {
    /// <summary>
    /// Helper function that runs netsh and returns the output in a string
    /// </summary>
    static string RunNetshAndCaptureOutput(string commandArguments) {
      // The process is never waited on; reading output to the end returns once netsh closes its
      // stdout.
      using Process process = new Process {
        StartInfo = new ProcessStartInfo {
          FileName = "netsh.exe",
          Arguments = commandArguments,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          CreateNoWindow = true
        }
      };
      process.Start();

      using var output = process.StandardOutput;
      return output.ReadToEnd();
    }

    public static NetworkState GetNetworkConnectionStatus(System.Guid networkGuid){
      // Singleline lets .*? cross lines, so the lazy match takes the first State line after the
      // GUID line; both values must end in a carriage return, and the GUID is formatted in its
      // default lowercase hyphenated form and matched case-sensitively.
      Regex regex = new Regex(string.Format("GUID[ ]*: {0}\\r.*?State[ ]*: (.+?)\\r", networkGuid), RegexOptions.Singleline);
      string netshOutput = RunNetshAndCaptureOutput("lan show interfaces");
      var match = regex.Match(netshOutput);
      // On any success there are exactly two groups: the whole match and the State capture.
      if (match.Success && match.Groups.Count == 2) {
        string status = match.Groups[1].ToString();
        // Comparisons are exact; for example "Connected. Authentication failed." gives
        // ConnectedAuthenticationFailed, and any other wording falls to default.
        switch (status){
          case "Connected. Authentication succeeded.":
            return NetworkState.Authenticated;
          case "Connected. 802.1X authentication not enabled":
            return NetworkState.NoAuthentication;
          case "Connected. Authentication failed.":
            return NetworkState.ConnectedAuthenticationFailed;
          case "Connected. Network does not support authentication.":
            return NetworkState.NoAuthenticator;
          case "Network cable unplugged":
            return NetworkState.CableUnplugged;
          case "Connection blocked. Authentication failed.":
            return NetworkState.AuthenticationFailed;
          case "Attempting to authenticate":
            return NetworkState.Authenticating;
          case "Not enabled":
            return NetworkState.NotEnabled;
          default:
            Dus.Trace2(string.Format("Unrecognised status: [{0}]", status));
            return NetworkState.NotEnabled;
        }
      }

      Dus.Trace2(string.Format("Failed finding the status of {0} within {1}", networkGuid, netshOutput));
      return NetworkState.NotEnabled;
    }

  }
}
