/*
 * Shows a string object from debuggee memory as a primitive value with no children. The text is
 * read on first presentation and cached in a field. The runtime's array layout for the string type
 * locates both the length and the characters.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Win32.MemoryView;

public class MemoryViewStringReference : MemoryViewBaseReference {
  private string? value;

  public MemoryViewStringReference(ulong address, string? name, IObjectValueSource<CorEvaluationContext>? parentSource,
    CorEvaluationContext context, CorObjectAdaptor adaptor,
    ICorDebugProcess5 process, COR_TYPEID typeId, COR_TYPE_LAYOUT layout, ulong objectSize) : base(address, name, parentSource,
    context, adaptor,
    process, typeId, layout, objectSize) { }

  public override string GetPresentationValue() {
    if (value == null) {
      value = GetStringValue();
    }

    return value;
  }

  public override ObjectValue GetValue(ObjectPath path, IEvaluationOptions options) {
    return ObjectValue.CreatePrimitive(this, ObjectPath.CreatePath(this), new TypePresentation(TypeName),
      new SimpleValuePresentation(GetPresentationValue(), StringPresentationKind.String),
      ObjectValueFlags.Primitive);
  }

  protected override ObjectValue[] OnGetChildren(ObjectPath path, int index, int count, CorEvaluationContext context) {
    return new ObjectValue[0];
  }

  private unsafe string GetStringValue() {
    Process.GetArrayLayout(TypeId, out var arrayLayout).AssertSucceeded("GetArrayLayout fail");

    // Both addresses are computed before the count is read, because the read below overwrites
    // countOffset with the length.
    var countAddress = Address + arrayLayout.countOffset;
    var firstElementAddress = Address + arrayLayout.firstElementOffset;

    var corProcess = Context.Session.CorProcess;
    // The 32-bit character count is stored in the countOffset field, which holds the length from
    // this point on.
    corProcess.ReadMemory(countAddress, sizeof(uint), new IntPtr(&arrayLayout.countOffset), out _)
      .AssertSucceeded("ReadMemory");

    var chars = new char[arrayLayout.countOffset];

    fixed (char* pointer = chars) {
      // Each char is two bytes, so a length of 5 reads 10 bytes straight into the pinned array.
      corProcess.ReadMemory(firstElementAddress, (int)arrayLayout.countOffset * 2, new IntPtr(pointer), out _)
        .AssertSucceeded("ReadMemory failed");
    }

    return new string(chars);
  }
}
