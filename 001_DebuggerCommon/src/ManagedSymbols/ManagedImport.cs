using JetBrains.Annotations;
using JetBrains.Metadata.Access;

namespace Debugger.Common.ManagedSymbols
{
  /// <summary>
  /// One import entry; TargetNamespace and TargetTypeString may each be null, and Alias is null for
  /// a plain using.
  /// </summary>
  public class ManagedImport : IManagedImport
  {
    public string Alias { get; }
    /// <summary>
    ///   `using A.B.C;` yields "A.B.C". `using X=A.B.C;` yields "A.B.C".
    /// </summary>
    public string TargetNamespace { get; }
    /// <summary>
    ///   `using B(string,int);`, `using X=A.B(string,int);`, `import(B(string,int));`
    /// </summary>
    public string TargetTypeString { get; }
    public MetadataToken TargetTypeToken { get; }

    public ManagedImport([CanBeNull] string alias, [CanBeNull] string targetNamespace, [CanBeNull] string targetTypeString, MetadataToken targetTypeToken)
    {
      Alias = alias;
      TargetNamespace = targetNamespace;
      TargetTypeString = targetTypeString;
      TargetTypeToken = targetTypeToken;
    }
  }
}
