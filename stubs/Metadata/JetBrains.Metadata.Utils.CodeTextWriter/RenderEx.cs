// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.CodeTextWriter.RenderEx): metadata types
// written the way C# spells them (keywords for primitives, Name<Args>, T[], T*, ref T).
using System.Linq;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Metadata.Utils.CodeTextWriter
{
  public static class RenderEx
  {
    public static string RenderToCSharp(this IMetadataType type, bool withNamespaces = false)
    {
      switch (type)
      {
        case null: return "?";
        case IMetadataArrayType array: return array.ElementType.RenderToCSharp(withNamespaces) + "[" + new string(',', (int) array.Rank - 1) + "]";
        case IMetadataPointerType pointer: return pointer.Type.RenderToCSharp(withNamespaces) + "*";
        case IMetadataReferenceType reference: return "ref " + reference.Type.RenderToCSharp(withNamespaces);
        case IMetadataGenericArgumentReferenceType argument: return argument.Argument.Name;
        case IMetadataClassType classType when classType.Type != null:
          var keyword = Keyword(classType.Type.FullyQualifiedName);
          if (keyword != null) return keyword;
          var name = classType.Type.Name;
          var tick = name.IndexOf('`');
          if (tick >= 0) name = name.Substring(0, tick);
          if (classType.Type.DeclaringType != null)
            name = new MetadataClassType(classType.Type.DeclaringType, new IMetadataType[0]).RenderToCSharp(withNamespaces) + "." + name;
          else if (withNamespaces && !string.IsNullOrEmpty(classType.Type.NamespaceName))
            name = classType.Type.NamespaceName + "." + name;
          return classType.Arguments.Length == 0 ? name : name + "<" + string.Join(", ", classType.Arguments.Select(x => x.RenderToCSharp(withNamespaces))) + ">";
        default: return type.FullName;
      }
    }

    private static string Keyword(string fullName)
    {
      switch (fullName)
      {
        case "System.Object": return "object";
        case "System.String": return "string";
        case "System.Boolean": return "bool";
        case "System.Char": return "char";
        case "System.SByte": return "sbyte";
        case "System.Byte": return "byte";
        case "System.Int16": return "short";
        case "System.UInt16": return "ushort";
        case "System.Int32": return "int";
        case "System.UInt32": return "uint";
        case "System.Int64": return "long";
        case "System.UInt64": return "ulong";
        case "System.Single": return "float";
        case "System.Double": return "double";
        case "System.Decimal": return "decimal";
        case "System.Void": return "void";
        default: return null;
      }
    }
  }
}
