// Stand-in for a Roslyn internal (Microsoft.CodeAnalysis.Debugging.ImportRecord): one using directive of the scope
// an expression is compiled in.
namespace Microsoft.CodeAnalysis.Debugging
{
  /// <summary>
  /// This stub has only namespace and type targets; Roslyn's enum also has others, such as
  /// XmlNamespace.
  /// </summary>
  public enum ImportTargetKind
  {
    Namespace,
    Type,
  }

  public struct ImportRecord
  {
    public ImportRecord(ImportTargetKind targetKind, string alias, ITypeSymbol targetType, string targetString, IAssemblySymbol targetAssembly,
      string targetAssemblyAlias)
    {
      TargetKind = targetKind;
      Alias = alias;
      TargetType = targetType;
      TargetString = targetString;
      TargetAssembly = targetAssembly;
      TargetAssemblyAlias = targetAssemblyAlias;
    }

    public ImportTargetKind TargetKind { get; }
    public string Alias { get; }
    public ITypeSymbol TargetType { get; }
    public string TargetString { get; }
    public IAssemblySymbol TargetAssembly { get; }
    public string TargetAssemblyAlias { get; }
  }
}
