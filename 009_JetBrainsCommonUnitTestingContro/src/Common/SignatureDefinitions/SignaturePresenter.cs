namespace JetBrains.Common.SignatureDefinitions
{
  /// <summary>
  /// How a method signature of a navigation info is written, so that the navigation can read it back.
  /// </summary>
  public sealed class SignaturePresenter
  {
    /// <summary>
    /// Full type names of the parameters, as the runtime writes them.
    /// </summary>
    public static readonly SignaturePresenter Full = new SignaturePresenter("Full");

    private SignaturePresenter(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }
}
