/*
 * Tests the certificate tools against the current user's X509 stores, using ECDsa certificates
 * generated for each test. Propagation and removal are checked by looking up thumbprints in the My
 * store. Validation is checked against a root that is added to the Root store for the test and
 * removed again. Tests that change a store undo the change in finally.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ixvera.IFace.Cosani;
using Xunit;

namespace Cosan.Tests {
  public class CertificateTests {
    private readonly ICertificateToolsServiceProvider mTools = ModuleTests.StartCosan().GetCertificateToolsServiceProvider();

    /// <summary>
    /// fromDays and toDays are day offsets from now, so -5 and -1 give a certificate that expired a
    /// day ago. Without an issuer, the result is a self-signed CA with critical basic constraints
    /// and no path-length limit. With an issuer, it is signed by the issuer and gets a random
    /// 8-byte serial.
    /// </summary>
    private static X509Certificate2 Create(string name, int fromDays, int toDays, X509Certificate2 issuer = null) {
      using var key = ECDsa.Create();
      var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
      DateTimeOffset now = DateTimeOffset.UtcNow;
      if (issuer == null) {
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        return request.CreateSelfSigned(now.AddDays(fromDays), now.AddDays(toDays));
      }
      return request.Create(issuer, now.AddDays(fromDays), now.AddDays(toDays), RandomNumberGenerator.GetBytes(8));
    }

    private static string Base64(X509Certificate2 cert) {
      // RawData is the DER encoding, which matches the base64-of-DER form the tools take.
      return Convert.ToBase64String(cert.RawData);
    }

    private static bool InStore(X509Certificate2 cert, StoreName name = StoreName.My) {
      using var store = new X509Store(name, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadOnly);
      // validOnly false finds expired or untrusted certificates as well.
      return store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0;
    }

    private static void InRootStore(X509Certificate2 root, bool add) {
      using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      if (add) {
        store.Add(root);
      } else {
        store.Remove(root);
      }
    }

    [Fact]
    public void PropagatePutsCertificatesIntoTheUserStore() {
      X509Certificate2 first = Create("cosan-propagate-1", -1, 30), second = Create("cosan-propagate-2", -1, 30);
      try {
        mTools.PropagateCertificatesToProcessUser(new List<string> { Base64(first), Base64(second) });

        Assert.True(InStore(first));
        Assert.True(InStore(second));
      } finally {
        mTools.RemovePropagatedCertificatesFromProcessUser(new List<string> { Base64(first), Base64(second) });
      }
    }

    [Fact]
    public void RemoveTakesListedCertificatesOutAndLeavesTheOthers() {
      X509Certificate2 removed = Create("cosan-remove", -1, 30), kept = Create("cosan-keep", -1, 30);
      mTools.PropagateCertificatesToProcessUser(new List<string> { Base64(removed), Base64(kept) });
      try {
        mTools.RemovePropagatedCertificatesFromProcessUser(new List<string> { Base64(removed) });

        Assert.False(InStore(removed));
        Assert.True(InStore(kept));
      } finally {
        mTools.RemovePropagatedCertificatesFromProcessUser(new List<string> { Base64(kept) });
      }
      // After the finally, the second certificate is gone as well.
      Assert.False(InStore(kept));
    }

    [Fact]
    public void ValidateSelfSignedUntrustedIsNoValidChainButInTime() {
      // An untrusted self-signed certificate fails the chain, while its dates (-1 to 30 days) are
      // still in range.
      ValidateCertificateResult result = mTools.ValidateCertificate(Base64(Create("cosan-untrusted", -1, 30)), false, 5, true);

      Assert.False(result.ChainValid);
      Assert.True(result.TimeValid);
    }

    [Fact]
    public void ValidateChainsToATrustedRootAndChecksTime() {
      // The root starts 10 days back, so both leaf windows fall within its validity.
      X509Certificate2 root = Create("cosan-root", -10, 30);
      string valid = Base64(Create("cosan-leaf", -1, 20, root)), expired = Base64(Create("cosan-expired", -5, -1, root));
      InRootStore(root, true);
      try {
        ValidateCertificateResult trusted = mTools.ValidateCertificate(valid, false, 5, true);
        Assert.True(trusted.ChainValid);
        Assert.True(trusted.TimeValid);

        ValidateCertificateResult timeChecked = mTools.ValidateCertificate(expired, false, 5, true);
        // With the time check on, expiry also breaks the chain.
        Assert.False(timeChecked.ChainValid);
        Assert.False(timeChecked.TimeValid);

        // Without the time check the chain holds, but the expiry still shows in TimeValid.
        ValidateCertificateResult timeIgnored = mTools.ValidateCertificate(expired, false, 5, false);
        Assert.True(timeIgnored.ChainValid);
        Assert.False(timeIgnored.TimeValid);
      } finally {
        InRootStore(root, false);
      }
      // Checks that the Root store no longer holds the root.
      Assert.False(InStore(root, StoreName.Root));
    }
  }
}
