namespace Ixvera.IFace.Cosani {
  /// <summary>
  /// The COSAN service as its callers reach it through <see cref="CosanConnector"/>.
  /// </summary>
  public interface ICosan {
    ICertificateToolsServiceProvider GetCertificateToolsServiceProvider();

    /// <summary>
    /// Reports each state change of the adapter to the observer until it is unsubscribed.
    /// </summary>
    void SubscribeNetworkAdapterState(string adapterGuid, INetworkStatusNotifications observer);

    void UnsubscribeNetworkAdapterState(INetworkStatusNotifications observer);
  }
}
