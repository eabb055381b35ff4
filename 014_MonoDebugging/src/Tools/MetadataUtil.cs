/*
 * Dispatches a metadata type to the matching callback of an IMetadataTypeTransformer. Generic
 * parameter references are substituted directly from the transformer's argument arrays.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Tools
{
  public static class MetadataUtil
  {
    [NotNull]
    public static TTarget Transform<TTarget>([CanBeNull] this IMetadataType metadataType, [NotNull] IMetadataTypeTransformer<TTarget> transformer)
    {
      switch (metadataType)
      {
        case IMetadataArrayType arrayType:
          return transformer.CreateArray(arrayType);
        case IMetadataPointerType pointerType:
          return transformer.CreatePointer(pointerType);
        case IMetadataReferenceType referenceType:
          return transformer.CreateReference(referenceType);
        case IMetadataFunctionPointerType functionPointerType:
          // Function pointer signatures cannot be converted and always throw.
          throw new NotSupportedException("Metadata function pointers are not supported");
        case IMetadataClassType classType:
          // A class type whose info is an array type info is unwrapped and transformed as that
          // array type, so it reaches CreateArray instead of CreateClass.
          if (classType.Type is IMetadataArrayTypeInfo arrayTypeInfo)
            return Transform(arrayTypeInfo.ArrayType, transformer);
          return transformer.CreateClass(classType);
        case IMetadataGenericArgumentReferenceType genericArgumentReferenceType:
          var argument = genericArgumentReferenceType.Argument;
          var index = argument.Index;
          // Method parameters index MethodGenericArguments, and every other kind indexes
          // TypeGenericArguments. An index at or past the array length throws: for example, method
          // parameter 1 with a single method argument fails because 1 >= 1.
          if (argument.Kind == GenericArgumentKind.Method)
          {
            if (index >= (uint) transformer.MethodGenericArguments.Length)
              throw new InvalidOperationException($"Cannot substitute generic method parameter with index {index} because method substitution has only {transformer.MethodGenericArguments.Length} types");

            return transformer.MethodGenericArguments[index];
          }
          if (index >= (uint) transformer.TypeGenericArguments.Length)
            throw new InvalidOperationException($"Cannot substitute generic type parameter with index {index} because type substitution has only {transformer.TypeGenericArguments.Length} types");

          return transformer.TypeGenericArguments[index];
        // Any other IMetadataType subtype is rejected.
        default:
          throw new InvalidOperationException($"Unexpected metadata type {metadataType.GetType()}");
      }
    }
  }
}
