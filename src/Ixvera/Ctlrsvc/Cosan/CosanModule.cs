/*
 * Registers one server instance with the connector at module start, then confirms initialisation.
 */
using Ixvera.IFace.Cosani;
using Ixvera.IFace.Pri2;

namespace Ixvera.Ctlrsvc.Cosan {
  public sealed class CosanModule : Module {
    private readonly ICosan mCosanServer = new CosanServer();

    protected override void Init() {
      CosanConnector.RegisterServer(mCosanServer);

      ConfirmInit();
    }
  }
}
