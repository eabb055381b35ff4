using JetBrains.Annotations;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// Makes the references a back end shows for "this" and for fields. "this" of a class instance is read-only (it
  /// can't be assigned); of a struct it may be. A null "this" (static frame) gives no reference.
  /// </summary>
  public abstract class ValueReferenceFactory<TContext, TType, TValue, TMetaField> : IValueReferenceFactory<TContext, TType, TValue, TMetaField>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    public ValueReference<TContext, TType, TValue>[] EmptyReferenceArray { get; } = new ValueReference<TContext, TType, TValue>[0];

    [CanBeNull]
    public ValueReference<TContext, TType, TValue> CreateThisReference([NotNull] IObjectValueAdaptor<TContext, TType, TValue> adapter,
      [NotNull] TContext context, [CanBeNull] TValue thisObject)
    {
      if (thisObject == null || adapter.IsNull(context, thisObject))
        return null;
      var flags = ObjectValueFlags.Literal;
      if (!adapter.IsValueType(context, thisObject))
        flags |= ObjectValueFlags.ReadOnly;
      return CreateThisReferenceImpl(context, thisObject, flags);
    }

    [NotNull]
    protected abstract ValueReference<TContext, TType, TValue> CreateThisReferenceImpl([NotNull] TContext context, [NotNull] TValue thisObject,
      ObjectValueFlags objectValueFlags);

    public abstract ValueReference<TContext, TType, TValue> CreateFieldReference(TContext context, TMetaField field, TValue ownerObject,
      TType ownerType, ObjectValueFlags flags, string name = null, IDebuggerHierarchicalObject parent = null);
  }
}
