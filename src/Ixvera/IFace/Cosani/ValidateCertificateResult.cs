/*
 * The two flags ValidateCertificate returns: chain validity and time validity.
 */
namespace Ixvera.IFace.Cosani {
  public class ValidateCertificateResult {
    public bool ChainValid { get; set; }

    public bool TimeValid { get; set; }
  }
}
