namespace Ixvera.IFace.Cosani {
  /// <summary>
  /// Implemented by the caller that subscribes to an adapter's state.
  /// </summary>
  public interface INetworkStatusNotifications {
    void StateChanged(NetworkState state);
  }
}
