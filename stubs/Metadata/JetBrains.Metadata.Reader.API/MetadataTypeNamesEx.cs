// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API type helpers): the assembly-qualified name
// of a metadata type, its pointer type, the underlying type of an enum, class constructors, and the substitution of a
// method's type parameters.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataTypeNamesEx
  {
    extension(IMetadataType type)
    {
      /// <summary>"N.List`1[[System.Int32, mscorlib, ...]], Asm, ..." — the name reflection resolves a type by.</summary>
      public string AssemblyQualifiedName
      {
        get
        {
          var element = type;
          while (element is IMetadataArrayType || element is IMetadataPointerType || element is IMetadataReferenceType)
            element = element is IMetadataArrayType array ? array.ElementType : element is IMetadataPointerType pointer ? pointer.Type : ((IMetadataReferenceType) element).Type;
          var assembly = (element as IMetadataClassType)?.Type?.Assembly?.AssemblyName;
          var name = GetReflectionName(type);
          return assembly == null || assembly.IsEmpty ? name : name + ", " + assembly.FullName;
        }
      }
    }

    private static string GetReflectionName(IMetadataType type)
    {
      switch (type)
      {
        case IMetadataArrayType array:
          return GetReflectionName(array.ElementType) + (array.IsVector ? "[]" : "[" + new string(',', (int) array.Rank - 1) + "]");
        case IMetadataPointerType pointer:
          return GetReflectionName(pointer.Type) + "*";
        case IMetadataReferenceType reference:
          return GetReflectionName(reference.Type) + "&";
        case IMetadataClassType classType when classType.Type != null:
          return classType.Arguments.Length == 0
            ? classType.Type.FullyQualifiedName
            : classType.Type.FullyQualifiedName + "[" + string.Join(",", classType.Arguments.Select(x => "[" + x.AssemblyQualifiedName + "]")) + "]";
        default:
          return type.FullName;
      }
    }

    public static IMetadataPointerType ToPointerType(this IMetadataType type) => new MetadataPointerType(type);

    /// <summary>The type of an enum's value field (value__).</summary>
    public static IMetadataType GetUnderlyingEnumType(this IMetadataType type) =>
      type.GetTypeInfoForMetadataType()?.GetFields().FirstOrDefault(x => !x.IsStatic)?.Type;

    public static bool IsClassConstructor(this IMetadataMethod method) => method.IsRuntimeSpecialName && method.Name == ".cctor";

    /// <summary>The type with the method's own type parameters replaced by the arguments it is instantiated with.</summary>
    public static IMetadataType SubstituteGenericArguments(this IMetadataType type, MethodSpecification method, IMetadataType[] methodArguments)
    {
      var parameters = method.Method.GenericArguments;
      if (parameters == null || parameters.Length == 0 || methodArguments == null || methodArguments.Length == 0)
        return type;
      var substitution = new Dictionary<IMetadataGenericArgument, IMetadataType>();
      for (var i = 0; i < parameters.Length && i < methodArguments.Length; i++)
        substitution[parameters[i]] = methodArguments[i];
      return type.SubstituteGenericArguments(substitution);
    }
  }
}
