namespace Ixvera.IFace.Cosani {
  /// <summary>
  /// Link and 802.1X state of a wired adapter.
  /// </summary>
  public enum NetworkState {
    NotEnabled,
    CableUnplugged,
    NoAuthentication,
    NoAuthenticator,
    Authenticating,
    Authenticated,
    AuthenticationFailed,
    ConnectedAuthenticationFailed
  }
}
