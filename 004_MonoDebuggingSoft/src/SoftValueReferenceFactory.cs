/*
 * Builds value references for this and for fields, each bound to the shared SoftDebuggerAdaptor
 * and the evaluation context.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftValueReferenceFactory : ValueReferenceFactory<SoftEvaluationContext, TypeMirror, Value, FieldInfoMirror>
  {
    public SoftDebuggerAdaptor Adapter { get; }

    public SoftValueReferenceFactory(SoftDebuggerAdaptor adapter)
    {
      Adapter = adapter;
    }

    protected override ValueReference<SoftEvaluationContext, TypeMirror, Value> CreateThisReferenceImpl(
      SoftEvaluationContext context, Value thisObject, ObjectValueFlags objectValueFlags)
    {
      return new ThisValueReference(Adapter, context, objectValueFlags);
    }

    public override ValueReference<SoftEvaluationContext, TypeMirror, Value> CreateFieldReference(
      SoftEvaluationContext context, FieldInfoMirror field, Value ownerObject, TypeMirror ownerType,
      ObjectValueFlags flags, string name = null, IDebuggerHierarchicalObject parent = null)
    {
      // The field reference is created without a batch; ParentSource records the hierarchical
      // parent, or null when none is given.
      return new FieldValueReference(Adapter, context, field,
        ownerObject, ownerType, name, flags, (FieldReferenceBatch) null) {ParentSource = parent};
    }
  }
}
