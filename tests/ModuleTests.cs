using Ixvera.Ctlrsvc.Cosan;
using Ixvera.IFace.Cosani;
using Xunit;

namespace Cosan.Tests {
  public class ModuleTests {
    /// <summary>
    /// Does the host's part, as the example does, and returns what a caller gets.
    /// </summary>
    internal static ICosan StartCosan() {
      var module = new CosanModule();
      module.Start();
      Assert.True(module.InitConfirmed);
      return CosanConnector.GetServer();
    }

    [Fact]
    public void StartRegistersTheServerAndConfirmsInit() {
      ICosan cosan = StartCosan();

      Assert.NotNull(cosan.GetCertificateToolsServiceProvider());
    }
  }
}
