// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API method extensions): whether a method is the
// body of a lambda, as the C# compiler names those ("<Outer>b__0_0").
namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataMethodEx
  {
    public static bool IsLambda(this IMetadataMethod method) => method.Name.StartsWith("<") && method.Name.Contains(">b__");
  }
}
