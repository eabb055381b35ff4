// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.MetadataUtil): questions about types and
// methods read from metadata.
using System;
using System.IO;
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataUtil
  {
    /// <summary>Whether the type is declared in the runtime's core library (the assembly that defines System.Object).</summary>
    public static bool IsRuntimeCoreLibType(IMetadataType type) => MetadataTypeEx.IsRuntimeCoreLibType(type);

    /// <summary>Whether the module file is a runtime core library (mscorlib, System.Private.CoreLib).</summary>
    public static bool IsRuntimeCoreLibAssembly(string moduleFileName)
    {
      if (string.IsNullOrEmpty(moduleFileName)) return false;
      var name = Path.GetFileNameWithoutExtension(moduleFileName);
      return string.Equals(name, "mscorlib", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(name, "System.Private.CoreLib", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The type definition behind a class type, or null for arrays, pointers and other constructed types.</summary>
    public static IMetadataTypeInfo GetTypeInfoForMetadataType(IMetadataType type) => (type as IMetadataClassType)?.Type;

    /// <summary>Whether the method carries an attribute of any of the given types (compared by full name).</summary>
    public static bool HasAttributeOfTypes(IMetadataMethod method, params Type[] attributeTypes) =>
      method.CustomAttributesTypeNames.Any(name => attributeTypes.Any(t => t.FullName == name.FullName.GetText()));

    public static bool IsGeneric(IMetadataMethod method) => method.GenericArguments.Length > 0;

    /// <summary>The type's name as the CLR's reflection writes it: List`1[System.Int32], Outer+Inner, System.Int32[].</summary>
    public static string FormatTypeNameClrStyle(this IMetadataType type)
    {
      switch (type)
      {
        case IMetadataClassType classType when classType.Type != null:
          var name = classType.Type.FullyQualifiedName;
          return classType.Arguments.Length == 0 ? name : name + "[" + string.Join(",", classType.Arguments.Select(FormatTypeNameClrStyle)) + "]";
        case IMetadataArrayType array:
          return FormatTypeNameClrStyle(array.ElementType) + (array.IsVector ? "[]" : "[" + new string(',', (int) array.Rank - 1) + "]");
        case IMetadataPointerType pointer:
          return FormatTypeNameClrStyle(pointer.Type) + "*";
        case IMetadataReferenceType reference:
          return FormatTypeNameClrStyle(reference.Type) + "&";
        default:
          return type?.FullName;
      }
    }

    private static readonly string[][] ourImplicitNumericConversions =
    {
      new[] {"System.SByte", "System.Int16", "System.Int32", "System.Int64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Byte", "System.Int16", "System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Int16", "System.Int32", "System.Int64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Int32", "System.Int64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Int64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.UInt64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Char", "System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal"},
      new[] {"System.Single", "System.Double"},
    };

    /// <summary>
    /// C#'s implicit conversions between metadata types: identity, numeric widening, to a base class or an implemented
    /// interface, to Nullable of the type, and (with boxing) from a value type to object or its interfaces.
    /// </summary>
    public static bool IsImplicitlyConvertibleTo(IMetadataType from, IMetadataType to, bool allowBoxing)
    {
      if (from == null || to == null) return false;
      if (from.IsEqualTo(to)) return true;
      var fromName = (from as IMetadataClassType)?.Type?.FullyQualifiedName;
      var toName = (to as IMetadataClassType)?.Type?.FullyQualifiedName;
      if (fromName != null && toName != null && ourImplicitNumericConversions.Any(x => x[0] == fromName && x.Skip(1).Contains(toName))) return true;
      if (to.IsNullable() && to is IMetadataClassType nullable && nullable.Arguments.Length == 1 && IsImplicitlyConvertibleTo(from, nullable.Arguments[0], allowBoxing)) return true;
      if (from.IsValueType() && !allowBoxing) return false;
      if (toName == "System.Object") return true;
      return to.IsBaseOf(from) || to.IsInterface() && to.IsImplementedBy(from);
    }
  }
}
