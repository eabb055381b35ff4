/*
 * Creates value references for the CLR debugging backend. Each reference it builds receives the
 * CorObjectAdaptor injected at construction, along with the context and flags the caller passes.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof (CorDebuggerType))]
  public class CorValueReferenceFactory : ValueReferenceFactory<CorEvaluationContext, ICorDebugType, ICorValue, IMetadataField>
  {
    public CorValueReferenceFactory(CorObjectAdaptor adapter)
    {
      Adapter = adapter;
    }

    public CorObjectAdaptor Adapter { get; }

    /// <summary>
    /// The returned reference wraps the given this object together with the shared adaptor.
    /// </summary>
    protected override ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> CreateThisReferenceImpl(CorEvaluationContext context,
      ICorValue thisObject, ObjectValueFlags objectValueFlags)
    {
      return new ThisReference(Adapter, context, thisObject, objectValueFlags);
    }

    public override ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> CreateFieldReference(CorEvaluationContext context,
      IMetadataField field, ICorValue ownerObject, ICorDebugType ownerType, ObjectValueFlags flags, string name = null,
      IDebuggerHierarchicalObject parent = null)
    {
      // The optional parent is set through ParentSource after construction, so omitting it leaves
      // the reference without a parent source.
      return new FieldReference(Adapter, context, ownerObject, ownerType, field, name, flags) { ParentSource = parent };
    }
  }
}
