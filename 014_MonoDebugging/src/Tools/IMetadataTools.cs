/*
 * Extends the two-parameter metadata tools with field, property and event queries, and declares a
 * transformer that maps metadata type shapes to a target form. The extension lists a type's
 * members and gives each one's name and whether it is static. The transformer has one factory per
 * array, pointer, reference and class type, plus the generic arguments of the method and type.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Tools
{
  public interface IMetadataTools<TMetaType, TMetaMethod, TMetaField, TMetaProperty, TMetaEvent> :
    IMetadataTools<TMetaType, TMetaMethod>
  {
    [NotNull]
    TMetaField[] GetFields([NotNull] TMetaType type);

    [NotNull]
    TMetaProperty[] GetProperties([NotNull] TMetaType type);

    [NotNull]
    TMetaEvent[] GetEvents([NotNull] TMetaType type);

    [NotNull]
    string GetName([NotNull] TMetaField field);

    [NotNull]
    string GetName([NotNull] TMetaProperty property);

    [NotNull]
    string GetName([NotNull] TMetaEvent @event);

    bool IsStatic([NotNull] TMetaField field);

    bool IsStatic([NotNull] TMetaProperty property);

    bool IsStatic([NotNull] TMetaEvent @event);
  }

  public interface IMetadataTypeTransformer<out TTarget> {
    TTarget CreateArray(IMetadataArrayType arrayType);
    TTarget CreatePointer(IMetadataPointerType pointerType);
    TTarget CreateReference(IMetadataReferenceType referenceType);
    TTarget CreateClass(IMetadataClassType classType);
    TTarget[] MethodGenericArguments { get; }
    TTarget[] TypeGenericArguments { get; }
  }
}
