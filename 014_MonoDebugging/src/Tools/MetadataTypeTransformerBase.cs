/*
 * Base for converting metadata type signatures into some target type model. Each public Create
 * method first transforms the component types by calling Transform with this transformer, then
 * hands the results to an abstract overload. The recursion ends in CreateClass for types with no
 * arguments, or at generic parameters, which MetadataUtil.Transform takes directly from the two
 * argument arrays.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Tools
{
  public abstract class MetadataTypeTransformerBase<TTarget> : IMetadataTypeTransformer<TTarget>
  {
    protected MetadataTypeTransformerBase([NotNull] TTarget[] methodGenericArguments, [NotNull] TTarget[] typeGenericArguments)
    {
      MethodGenericArguments = methodGenericArguments;
      TypeGenericArguments = typeGenericArguments;
    }

    [NotNull]
    public TTarget[] MethodGenericArguments { get; }

    [NotNull]
    public TTarget[] TypeGenericArguments { get; }

    [NotNull]
    public TTarget CreateArray(IMetadataArrayType arrayType)
    {
      // Example: a two-dimensional array of a class T yields CreateClass(T, empty array) for the
      // element, then CreateArray(element, 2).
      var elementType = arrayType.ElementType.Transform(this);
      return CreateArray(elementType, (uint) arrayType.Rank);
    }

    [NotNull]
    public TTarget CreatePointer(IMetadataPointerType pointerType)
    {
      var type = pointerType.Type.Transform(this);
      return CreatePointer(type);
    }

    [NotNull]
    public TTarget CreateReference(IMetadataReferenceType referenceType)
    {
      var type = referenceType.Type.Transform(this);
      return CreateReference(type);
    }

    [NotNull]
    public TTarget CreateClass(IMetadataClassType classType)
    {
      var arguments = classType.Arguments;
      // Arguments are transformed in order, so the result array lines up index by index with the
      // class's generic arguments.
      var transformedArguments = new TTarget[arguments.Length];
      for (var i = 0; i < arguments.Length; i++)
        transformedArguments[i] = arguments[i].Transform(this);
      return CreateClass(classType.Type, transformedArguments);
    }

    protected abstract TTarget CreateArray(TTarget elementType, uint rank);
    protected abstract TTarget CreatePointer(TTarget pointerType);
    protected abstract TTarget CreateReference(TTarget referenceType);
    protected abstract TTarget CreateClass(IMetadataTypeInfo classInfo, TTarget[] genericTypeArguments);
  }
}
