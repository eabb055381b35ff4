/*
 * Creates value references for an object's this and for fields, and supplies a shared empty
 * reference array. A field reference takes the field metadata, the owner object and owner type,
 * flags, and optionally a name and a parent hierarchical object, both defaulting to null.
 */
using JetBrains.Annotations;
using JetBrains.Util;

using Mono.Debugging.Backend;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation
{
    public interface IValueReferenceFactory<TContext, TType, TValue, in TMetaField>
        where TContext : EvaluationContext
        where TType : class
        where TValue : class
    {
        ValueReference<TContext, TType, TValue> CreateThisReference(IObjectValueAdaptor<TContext, TType, TValue> adapter, TContext context, TValue thisObject);

        ValueReference<TContext, TType, TValue> CreateFieldReference(TContext context, TMetaField field, TValue ownerObject, TType ownerType, ObjectValueFlags flags, [CanBeNull] string name = null, [CanBeNull] IDebuggerHierarchicalObject parent = null);

        ValueReference<TContext, TType, TValue>[] EmptyReferenceArray { get; }
    }
}
