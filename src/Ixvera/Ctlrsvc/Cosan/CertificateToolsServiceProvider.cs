/*
 * Decodes base64 certificate strings into X509 certificates and adds them to, or removes them
 * from, the current user's personal store. It also checks a single certificate by building its
 * chain. ValidateCertificate gets the chain from GetCertificateChain, with revocation and time
 * policy set from its arguments. It then passes each chain status through IsTimeValid, so time
 * validity is reported apart from overall chain validity.
 */
using Ixvera.IFace.Cosani;
using Ixvera.Proglibs.Dus;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Ixvera.Ctlrsvc.Cosan {
  internal static class Utility{
    /// <summary>
    /// Decodes lazily, one certificate per enumeration step, so a malformed string throws only when
    /// reached, after earlier entries were already handed out.
    /// </summary>
    internal static IEnumerable<X509Certificate2> ToX509(this List<string> rawData){
      foreach (string raw in rawData){
        yield return new X509Certificate2(Convert.FromBase64String(raw));
      }
    }
  }

  internal sealed class CertificateToolsServiceProvider : ICertificateToolsServiceProvider {
    public void PropagateCertificatesToProcessUser(List<string> rawCertificatesData) {
      Dus.Trace2();
      using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser)) {
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 cert in rawCertificatesData.ToX509()) {
          store.Add(cert);
          // Disposing the decoded object releases its handle; the entry added to the store stays.
          cert.Dispose();
        }
        store.Close();
      }
    }

    public void RemovePropagatedCertificatesFromProcessUser(List<string> rawCertificatesData) {
      Dus.Trace2();
      using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser)) {
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 cert in rawCertificatesData.ToX509()) {
          // Passing the same base64 strings given to PropagateCertificatesToProcessUser removes
          // the certificates it added.
          store.Remove(cert);
          cert.Dispose();
        }
        store.Close();
      }
    }

    public ValidateCertificateResult ValidateCertificate(string certificate, bool checkRevocation, int revocationTimeoutSecs, bool checkTime){
      Dus.Trace2($"checkRevocation = {checkRevocation} revocationTimeoutSecs = {revocationTimeoutSecs} checkTime = {checkTime}");
      // Starts true and turns false only when some chain status is a time flag; an empty
      // ChainStatus leaves it true.
      bool timeValid = true;
      bool chainValid = false;
      var result = new ValidateCertificateResult();
      using (var chain = GetCertificateChain(new X509Certificate2(Convert.FromBase64String(certificate)), checkRevocation, revocationTimeoutSecs, checkTime, out chainValid)) {
        foreach (var status in chain.ChainStatus) {
          Dus.Trace2("status.Status = " + status.Status);
          // Example: statuses RevocationStatusUnknown then NotTimeValid give timeValid false,
          // while ChainValid still comes from Build alone.
          timeValid &= IsTimeValid(status.Status);
        }
      }
      result.TimeValid = timeValid;
      result.ChainValid = chainValid;
      return result;
    }

    static X509Chain GetCertificateChain(X509Certificate2 cert, bool checkRevocation, int revocationTimeoutSecs, bool checkTime, out bool chainValid){
      var chain = new X509Chain();
      // Bounds how long online retrieval, such as fetching revocation data, may take.
      chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(revocationTimeoutSecs);
      chain.ChainPolicy.RevocationMode = checkRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
      // With checkTime false, expiry, not-yet-valid, nesting and CTL time errors do not make Build
      // fail.
      chain.ChainPolicy.VerificationFlags = checkTime ? X509VerificationFlags.NoFlag : X509VerificationFlags.IgnoreCtlNotTimeValid | X509VerificationFlags.IgnoreNotTimeNested | X509VerificationFlags.IgnoreNotTimeValid;
      // Revocation is checked for every chain element except the root.
      chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
      // The caller owns the returned chain and must dispose it.
      chainValid = chain.Build(cert);
      Dus.Trace2("valid = " + chainValid.ToString());
      return chain;
    }

    /// <summary>
    /// False for any of the three time-related flags, true for every other status.
    /// </summary>
    static bool IsTimeValid(X509ChainStatusFlags flag){
      return flag != X509ChainStatusFlags.CtlNotTimeValid && // corresponds to X509_V_ERR_NO_VALID_SCTS, not sure if flag is correclty identified by 'Ctl' prefix
             flag != X509ChainStatusFlags.NotTimeNested && // corresponds to X509_V_ERR_INVALID_NON_CA
             flag != X509ChainStatusFlags.NotTimeValid; // corresponds to X509_V_ERR_CERT_HAS_EXPIRED and X509_V_ERR_CERT_NOT_YET_VALID
    }
  }
}
