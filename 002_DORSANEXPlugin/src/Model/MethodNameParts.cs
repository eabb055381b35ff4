using DORSANEX.Plugin.Implementation.Util;
using DORSANEX.Plugin.Model.Id;
using JetBrains.DotTrace.Dal.Timeline.NewMetadata.Parser.Symbols;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A runtime method name as the collector reports it: namespace and type, name and signature. The id
  /// is set once the parts are stored; equal parts share it.
  /// </summary>
  public class MethodNameParts
  {
    private EtwSignature myEtwSignature;

    public MethodNameParts(string namespaceAndType, string name, string signature)
    {
      NamespaceAndType = namespaceAndType;
      Name = name;
      Signature = signature;
    }

    public MethodNamePartsId Id { get; set; }
    public string NamespaceAndType { get; }
    public string Name { get; }
    public string Signature { get; }

    /// <summary>
    /// The type name without its namespace, e.g. "Outer+Inner" of "N.S.Outer+Inner".
    /// </summary>
    public string TypeName
    {
      get
      {
        var genericStart = NamespaceAndType.IndexOf('[');
        var lastDot = NamespaceAndType.LastIndexOf('.', genericStart < 0 ? NamespaceAndType.Length - 1 : genericStart);
        return NamespaceAndType.Substring(lastDot + 1);
      }
    }

    public string Fqn => NamespaceAndType + "." + Name;
    public string TypeAndName => TypeName + "." + Name;
    public string TypeAndNameAndSignature => TypeAndName + Signature;

    /// <summary>
    /// The signature parsed once, with hex addresses in it replaced by a placeholder.
    /// </summary>
    public EtwSignature EtwSignature
    {
      get
      {
        if (myEtwSignature == null)
        {
          var signature = EtwSignature.Parse(Signature ?? "");
          EtwSignaturePatch.Apply(signature);
          myEtwSignature = signature;
        }

        return myEtwSignature;
      }
    }

    public override string ToString() => Fqn + Signature;
  }
}
