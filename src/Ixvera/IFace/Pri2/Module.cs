namespace Ixvera.IFace.Pri2 {
  /// <summary>
  /// Base of a controller-service module: the host calls Start, the module sets itself up in Init
  /// and reports itself ready with ConfirmInit.
  /// </summary>
  public abstract class Module {
    public bool InitConfirmed { get; private set; }

    public void Start() {
      Init();
    }

    protected abstract void Init();

    protected void ConfirmInit() {
      InitConfirmed = true;
    }
  }
}
