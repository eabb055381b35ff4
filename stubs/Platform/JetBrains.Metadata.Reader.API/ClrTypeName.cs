// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.IClrTypeName, ClrTypeName): a CLR type
// name, with its short name. Kept here rather than in stubs/Metadata because the code-model stand-ins of this project
// take it.
namespace JetBrains.Metadata.Reader.API
{
  public interface IClrTypeName
  {
    /// <summary>Namespace-qualified, with '+' before nested type names.</summary>
    string FullName { get; }

    /// <summary>The last name: "SuppressMessageAttribute" of "System.Diagnostics.CodeAnalysis.SuppressMessageAttribute".</summary>
    string ShortName { get; }
  }

  public sealed class ClrTypeName : IClrTypeName
  {
    public ClrTypeName(string fullName)
    {
      FullName = fullName;
    }

    public string FullName { get; }

    public string ShortName => FullName.Substring(System.Math.Max(FullName.LastIndexOf('.'), FullName.LastIndexOf('+')) + 1);

    public override bool Equals(object obj) => obj is IClrTypeName other && other.FullName == FullName;
    public override int GetHashCode() => FullName.GetHashCode();
    public override string ToString() => FullName;
  }
}
