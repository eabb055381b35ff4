/*
 * Declares a factory that builds value references for this-objects and for fields, plus an empty
 * reference array.
 */
using JetBrains.Annotations;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation
{
  public interface IValueReferenceFactory<TContext, TType, TValue, in TMetaField>
    where TContext : EvaluationContext
    where TValue : class
    where TType : class
  {

    #region High Level API WithFlags

    ValueReference<TContext, TType, TValue> CreateThisReference(IObjectValueAdaptor<TContext, TType, TValue> adapter,
      TContext context, TValue thisObject);

    /// <summary>
    /// The field, owner object, owner type and flags are required, while name and parent are
    /// optional and default to null.
    /// </summary>
    ValueReference<TContext, TType, TValue> CreateFieldReference(TContext context, TMetaField field, TValue ownerObject,
      TType ownerType, ObjectValueFlags flags, [CanBeNull] string name = null,
      [CanBeNull] IDebuggerHierarchicalObject parent = null);

    ValueReference<TContext, TType, TValue>[] EmptyReferenceArray { get; }
    #endregion
  }
}
