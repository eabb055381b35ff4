// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.MetadataTypeName): the name of a type as a
// reference writes it, without resolving it.
namespace JetBrains.Metadata.Reader.API
{
  public sealed class MetadataTypeName
  {
    public MetadataTypeName(string fullName)
    {
      FullName = new QualifiedName(fullName);
    }

    public QualifiedName FullName { get; }

    public override string ToString() => FullName.GetText();

    /// <summary>A namespace-qualified name.</summary>
    public readonly struct QualifiedName
    {
      private readonly string myText;

      public QualifiedName(string text)
      {
        myText = text;
      }

      public string GetText() => myText;

      public override string ToString() => myText;
    }
  }
}
