/*
 * Creates the soft debugger's this references and field references, each bound to the adapter
 * given at construction.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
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
      // thisObject is not passed on; the reference is built from the context and flags.
      return new ThisValueReference(Adapter, context, objectValueFlags);
    }

    public override ValueReference<SoftEvaluationContext, TypeMirror, Value> CreateFieldReference(
      SoftEvaluationContext context, FieldInfoMirror field, Value ownerObject, TypeMirror ownerType,
      ObjectValueFlags flags, string name = null, Mono.Debugging.Backend.IDebuggerHierarchicalObject parent = null)
    {
      // The name and flags pass through as given, and the optional parent is set as ParentSource
      // after construction.
      return new FieldValueReference(Adapter, context, field, ownerObject, ownerType, name, flags, null)
        {ParentSource = parent};
    }
  }
}
