namespace Ixvera.IFace.Cosani {
  /// <summary>
  /// Where the module registers its server and callers get it back.
  /// </summary>
  public static class CosanConnector {
    private static volatile ICosan mServer;

    public static void RegisterServer(ICosan server) {
      mServer = server;
    }

    public static ICosan GetServer() {
      return mServer;
    }
  }
}
