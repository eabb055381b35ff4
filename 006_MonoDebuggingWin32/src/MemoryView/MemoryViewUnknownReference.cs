/*
 * Memory view node for element types with no dedicated presentation. It displays the fixed text
 * Unknown, builds an unknown-kind value carrying the type name, and has no children.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Win32.MemoryView;

public class MemoryViewUnknownReference : MemoryViewBaseReference {
  public MemoryViewUnknownReference(ulong address, string? name, IObjectValueSource<CorEvaluationContext>? parentSource, CorEvaluationContext context,
    CorObjectAdaptor adaptor, ICorDebugProcess5 process, COR_TYPEID typeId, COR_TYPE_LAYOUT layout, ulong objectSize) : base(address, name, parentSource,
    context, adaptor, process, typeId, layout, objectSize) { }

  /// <summary>
  /// The literal is returned whatever address or layout the base holds.
  /// </summary>
  public override string? GetPresentationValue() {
    return "Unknown";
  }

  public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options) {
    return ObjectValue.CreateUnknown(this, ObjectPath.CreatePath(this), new TypePresentation(TypeName), null);
  }

  /// <summary>
  /// An empty array means the node never expands.
  /// </summary>
  protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context) {
    return new ObjectValue[0];
  }
}
