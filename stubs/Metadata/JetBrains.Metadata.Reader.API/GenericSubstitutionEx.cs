// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): replacing the generic parameters a type
// names with the types a substitution maps them to.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public static class GenericSubstitutionEx
  {
    public static IMetadataType SubstituteGenericArguments(this IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      if (type == null || substitution == null || substitution.Count == 0) return type;
      switch (type)
      {
        case IMetadataGenericArgumentReferenceType reference:
          return substitution.TryGetValue(reference.Argument, out var result) ? result : type;
        case IMetadataClassType classType when classType.Arguments.Length > 0:
          return new MetadataClassType(classType.Type, classType.Arguments.Select(x => x.SubstituteGenericArguments(substitution)).ToArray());
        case IMetadataArrayType arrayType:
          return new MetadataArrayType(arrayType.ElementType.SubstituteGenericArguments(substitution), arrayType.Rank, arrayType.IsVector);
        case IMetadataPointerType pointerType:
          return new MetadataPointerType(pointerType.Type.SubstituteGenericArguments(substitution));
        case IMetadataReferenceType referenceType:
          return new MetadataReferenceType(referenceType.Type.SubstituteGenericArguments(substitution));
        default:
          return type;
      }
    }

    public static IMetadataType SubstituteGenericArguments(this IMetadataType type, IMetadataClassType owner) =>
      owner == null ? type : type.SubstituteGenericArguments(owner.GetSubstitution());

    public static IMetadataClassType SubstituteGenericArguments(this IMetadataClassType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      (IMetadataClassType) ((IMetadataType) type).SubstituteGenericArguments(substitution);
  }
}
