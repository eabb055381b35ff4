/*
 * Builds the memory view node for a value at a debuggee address and picks the node kind from its
 * element type. For non-value types, the given address is a slot that holds a reference. The
 * 8-byte pointer in that slot is read, and the type id and layout are queried again from the
 * object it points to, so the node reflects the runtime type. A zero address yields a null node.
 * Other element types map to primitive, string, object, array or unknown nodes.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using Mono.Debugging.Backend;

namespace Mono.Debugging.Win32.MemoryView;

public static class MemoryViewReferenceUtils {
  /// <summary>
  /// For a class-typed slot holding 0x1000, the pointer 0x1000 is read and that object's layout
  /// replaces the declared one. If the slot holds 0, the declared typeId and layout are kept and a
  /// null node results.
  /// </summary>
  public static MemoryViewBaseReference GetMemoryViewReference(ulong address, CorElementType corElementType, COR_TYPEID typeId,
    COR_TYPE_LAYOUT typeLayout, string? name, IObjectValueSource<CorEvaluationContext>? parent, CorEvaluationContext context,
    CorObjectAdaptor adaptor, ICorDebugProcess5 process, ulong objectSize = 0) {
    var resultedAddress = address;
    if (!IsValueType(corElementType)) {
      resultedAddress = GetAddress(address, adaptor.Session.CorProcess);
      // Zero means a null reference, so no type is queried and the caller-supplied type
      // information passes through unchanged.
      if (resultedAddress > 0) {
        process.GetTypeID(resultedAddress, out typeId).AssertSucceeded("GetTypeID failed");
        process.GetTypeLayout(typeId, out typeLayout).AssertSucceeded("GetTypeLayout failed");
        corElementType = typeLayout.type;
      }
    }

    return GetMemoryViewReferenceWithMemoryAddress(resultedAddress, corElementType, typeId, typeLayout, name, parent, context, adaptor, process, objectSize);
  }

  /// <summary>
  /// Expects the address of the data itself, already dereferenced; no memory is read here.
  /// </summary>
  public static MemoryViewBaseReference GetMemoryViewReferenceWithMemoryAddress(ulong address, CorElementType corElementType, COR_TYPEID typeId,
    COR_TYPE_LAYOUT typeLayout, string? name, IObjectValueSource<CorEvaluationContext>? parent, CorEvaluationContext context,
    CorObjectAdaptor adaptor, ICorDebugProcess5 process, ulong objectSize = 0) {
    if (address == 0)
      return new MemoryViewNullReference(address, name, parent, context, adaptor, process, typeId, typeLayout, objectSize);
    // Every element type listed below maps to a node kind, and any value outside them throws.
    switch (corElementType) {
      case CorElementType.ELEMENT_TYPE_BOOLEAN:
      case CorElementType.ELEMENT_TYPE_CHAR:
      case CorElementType.ELEMENT_TYPE_I1:
      case CorElementType.ELEMENT_TYPE_U1:
      case CorElementType.ELEMENT_TYPE_I2:
      case CorElementType.ELEMENT_TYPE_U2:
      case CorElementType.ELEMENT_TYPE_I4:
      case CorElementType.ELEMENT_TYPE_U4:
      case CorElementType.ELEMENT_TYPE_I8:
      case CorElementType.ELEMENT_TYPE_U8:
      case CorElementType.ELEMENT_TYPE_R4:
      case CorElementType.ELEMENT_TYPE_R8:
      case CorElementType.ELEMENT_TYPE_I:
      case CorElementType.ELEMENT_TYPE_U:
        return new MemoryViewPrimitiveReference(address, name, parent, context, adaptor, process, typeId, typeLayout, objectSize);
      case CorElementType.ELEMENT_TYPE_STRING:
        return new MemoryViewStringReference(address, name, parent, context, adaptor, process, typeId, typeLayout, objectSize);
      // Value types and reference objects share the node that walks the layout's fields.
      case CorElementType.ELEMENT_TYPE_CLASS:
      case CorElementType.ELEMENT_TYPE_VALUETYPE:
      case CorElementType.ELEMENT_TYPE_OBJECT:
        return new MemoryViewVariableReference(context, adaptor, typeId, typeLayout, address, name, process, parent, objectSize);
      case CorElementType.ELEMENT_TYPE_SZARRAY:
      case CorElementType.ELEMENT_TYPE_ARRAY:
        return new MemoryViewArrayReference(address, name, parent, context, adaptor, process, typeId, typeLayout, objectSize);
      // Element types with no dedicated node, such as pointers, byrefs and generic placeholders,
      // get a node that shows no value and no children.
      case CorElementType.ELEMENT_TYPE_END:
      case CorElementType.ELEMENT_TYPE_VOID:
      case CorElementType.ELEMENT_TYPE_VAR:
      case CorElementType.ELEMENT_TYPE_BYREF:
      case CorElementType.ELEMENT_TYPE_PTR:
      case CorElementType.ELEMENT_TYPE_FNPTR:
      case CorElementType.ELEMENT_TYPE_GENERICINST:
      case CorElementType.ELEMENT_TYPE_TYPEDBYREF:
      case CorElementType.ELEMENT_TYPE_SENTINEL:
      case CorElementType.ELEMENT_TYPE_MVAR:
      case CorElementType.ELEMENT_TYPE_CMOD_REQD:
      case CorElementType.ELEMENT_TYPE_CMOD_OPT:
      case CorElementType.ELEMENT_TYPE_INTERNAL:
      case CorElementType.ELEMENT_TYPE_MAX:
      case CorElementType.ELEMENT_TYPE_MODIFIER:
      case CorElementType.ELEMENT_TYPE_PINNED:
        return new MemoryViewUnknownReference(address, name, parent, context, adaptor, process, typeId, typeLayout, objectSize);
      default:
        throw new ArgumentOutOfRangeException(nameof(corElementType), corElementType, null);
    }
  }

  /// <summary>
  /// Reads one 64-bit word at baseAddress into result through a pointer to the local, so a
  /// reference is taken as 8 bytes wide.
  /// </summary>
  private static unsafe ulong GetAddress(ulong baseAddress, ICorDebugProcess corDebugProcess) {
    ulong result = baseAddress;
    corDebugProcess.ReadMemory(baseAddress, sizeof(ulong), new IntPtr(&result), out _).AssertSucceeded("ReadMemory failed");
    return result;
  }

  /// <summary>
  /// Primitives, native ints and value types have their data inline at the address. Strings,
  /// classes, arrays and every other type are read as references.
  /// </summary>
  private static bool IsValueType(CorElementType type) {
    switch (type) {
      case CorElementType.ELEMENT_TYPE_BOOLEAN:
      case CorElementType.ELEMENT_TYPE_CHAR:
      case CorElementType.ELEMENT_TYPE_I1:
      case CorElementType.ELEMENT_TYPE_U1:
      case CorElementType.ELEMENT_TYPE_I2:
      case CorElementType.ELEMENT_TYPE_U2:
      case CorElementType.ELEMENT_TYPE_I4:
      case CorElementType.ELEMENT_TYPE_U4:
      case CorElementType.ELEMENT_TYPE_I8:
      case CorElementType.ELEMENT_TYPE_U8:
      case CorElementType.ELEMENT_TYPE_R4:
      case CorElementType.ELEMENT_TYPE_R8:
      case CorElementType.ELEMENT_TYPE_VALUETYPE:
      case CorElementType.ELEMENT_TYPE_I:
      case CorElementType.ELEMENT_TYPE_U:
        return true;
      default:
        return false;
    }
  }
}
