/*
 * An immutable split of a method name into three strings: namespace-and-type, simple name and
 * signature.
 */
namespace DORSANEX.Plugin.Dal
{
  public class MethodNameParts
  {
    public MethodNameParts(string namespaceAndType, string name, string signature)
    {
      NamespaceAndType = namespaceAndType;
      Name = name;
      Signature = signature;
    }

    public string NamespaceAndType { get; }
    public string Name { get; }
    public string Signature { get; }
  }
}
