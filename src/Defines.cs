/// <summary>
/// Holds this module's name as a shared string constant.
/// </summary>
internal struct Defines {
  public const string ModuleName = "COSAN";
}
