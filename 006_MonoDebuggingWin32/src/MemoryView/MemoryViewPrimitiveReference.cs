/*
 * Represents a primitive value at a memory address. The value is read and turned into text once,
 * in the constructor, using the layout's element type. Later calls return that stored text, so
 * changes made afterwards in the debuggee's memory are not shown.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Win32.MemoryView
{
  public class MemoryViewPrimitiveReference : MemoryViewBaseReference
  {
    private readonly string value;
    public MemoryViewPrimitiveReference(
      ulong address,
      string name, 
      IObjectValueSource<CorEvaluationContext> parentSource, 
      CorEvaluationContext context,
      CorObjectAdaptor adaptor, 
      ICorDebugProcess5 process,
      COR_TYPEID typeId,
      COR_TYPE_LAYOUT layout,
      ulong objectSize) 
      : base(address, name, parentSource, context, adaptor, process, typeId, layout, objectSize)
    {
      // Reading happens at construction, so a failed read surfaces when the reference is created
      // rather than when it is displayed.
      value = ValueTypeUtils.GetValueByAddress(Session.CorProcess, Layout.type, Address).ToString();
    }

    public override string GetPresentationValue()
    {
      return value;
    }

    public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options)
    {
      var objectPath = ObjectPath.CreatePath(this);
      // A primitive, non-expandable value whose display text is the cached string.
      return ObjectValue.CreatePrimitive(
        this, 
        objectPath,
        new TypePresentation(TypeName),
        new SimpleValuePresentation(GetPresentationValue(), null, StringPresentationKind.Normal, null),
        ObjectValueFlags.Primitive);
    }

    protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context)
    {
      return new ObjectValue[0];
    }
  }
}
