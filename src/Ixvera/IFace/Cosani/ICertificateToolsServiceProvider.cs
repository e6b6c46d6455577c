using System.Collections.Generic;

namespace Ixvera.IFace.Cosani {
  /// <summary>
  /// Certificate tools; each certificate is passed as the base64 of its DER encoding.
  /// </summary>
  public interface ICertificateToolsServiceProvider {
    void PropagateCertificatesToProcessUser(List<string> rawCertificatesData);

    void RemovePropagatedCertificatesFromProcessUser(List<string> rawCertificatesData);

    ValidateCertificateResult ValidateCertificate(string certificate, bool checkRevocation, int revocationTimeoutSecs, bool checkTime);
  }
}
