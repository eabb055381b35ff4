// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): plain SharpGen-style
// classes for the Values COM interfaces. Each raw method returns an HRESULT and is virtual, so a value made by the debugger itself can answer it; without a CLR behind the native
// pointer every call answers E_NOTIMPL (see Native), so callers take their failure paths.
using System;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugType : ComObject
  {
    /// <summary>
    /// Every method in this file ignores the native pointer and its arguments. Out values stay at
    /// their defaults (null, zero or the zero element type) and the HRESULT is always
    /// Native.NotImplemented. The real interfaces are answered by the runtime through the native
    /// vtable.
    /// </summary>
    public ICorDebugType(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetType(out CorElementType ty) { ty = default; return Native.NotImplemented; }
    public virtual int GetClass(out ICorDebugClass ppClass) { ppClass = default; return Native.NotImplemented; }
    public virtual int EnumerateTypeParameters(out ICorDebugTypeEnum ppTyParEnum) { ppTyParEnum = default; return Native.NotImplemented; }
    public virtual int GetFirstTypeParameter(out ICorDebugType value) { value = default; return Native.NotImplemented; }
    public virtual int GetBase(out ICorDebugType pBase) { pBase = default; return Native.NotImplemented; }
    public virtual int GetStaticFieldValue(uint fieldDef, ICorDebugFrame pFrame, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int GetRank(out uint pnRank) { pnRank = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugType2 : ComObject
  {
    public ICorDebugType2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetTypeID(out COR_TYPEID id) { id = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugTypeEnum : ComObject
  {
    public ICorDebugTypeEnum(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int Next(uint celt, ICorDebugType[] values, out uint pceltFetched) { pceltFetched = default; return Native.NotImplemented; }
    public virtual int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugValue : ComObject
  {
    public ICorDebugValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetType(out CorElementType pType) { pType = default; return Native.NotImplemented; }
    public virtual int GetSize(out uint pSize) { pSize = default; return Native.NotImplemented; }
    public virtual int GetAddress(out ulong pAddress) { pAddress = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugValue2 : ComObject
  {
    public ICorDebugValue2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetExactType(out ICorDebugType ppType) { ppType = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugGenericValue : ICorDebugValue
  {
    public ICorDebugGenericValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetValue(IntPtr pTo) { return Native.NotImplemented; }
    public virtual int SetValue(IntPtr pFrom) { return Native.NotImplemented; }
  }

  public partial class ICorDebugReferenceValue : ICorDebugValue
  {
    public ICorDebugReferenceValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int IsNull(out bool pbNull) { pbNull = default; return Native.NotImplemented; }
    public virtual int GetValue(out ulong pValue) { pValue = default; return Native.NotImplemented; }
    public virtual int SetValue(ulong value) { return Native.NotImplemented; }
    public virtual int Dereference(out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugHeapValue : ICorDebugValue
  {
    public ICorDebugHeapValue(IntPtr nativePtr) : base(nativePtr) { }
  }

  public partial class ICorDebugHeapValue2 : ComObject
  {
    public ICorDebugHeapValue2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int CreateHandle(CorDebugHandleType type, out ICorDebugHandleValue ppHandle) { ppHandle = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugObjectValue : ICorDebugValue
  {
    public ICorDebugObjectValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetClass(out ICorDebugClass ppClass) { ppClass = default; return Native.NotImplemented; }
    public virtual int GetFieldValue(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int IsValueClass(out bool pbIsValueClass) { pbIsValueClass = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugBoxValue : ICorDebugHeapValue
  {
    public ICorDebugBoxValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetObject(out ICorDebugObjectValue ppObject) { ppObject = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugStringValue : ICorDebugHeapValue
  {
    public ICorDebugStringValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetLength(out uint pcchString) { pcchString = default; return Native.NotImplemented; }
    public virtual int GetString(uint cchString, out uint pcchString, IntPtr szString) { pcchString = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugArrayValue : ICorDebugHeapValue
  {
    public ICorDebugArrayValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetRank(out uint pnRank) { pnRank = default; return Native.NotImplemented; }
    public virtual int GetCount(out uint pnCount) { pnCount = default; return Native.NotImplemented; }
    public virtual int GetDimensions(uint cdim, uint[] dims) { return Native.NotImplemented; }
    public virtual int GetElement(uint cdim, int[] indices, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int GetElementAtPosition(uint nPosition, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugHandleValue : ICorDebugReferenceValue
  {
    public ICorDebugHandleValue(IntPtr nativePtr) : base(nativePtr) { }
  }

  public partial class ICorDebugComObjectValue : ComObject
  {
    public ICorDebugComObjectValue(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetCachedInterfaceTypes(bool bIInspectableOnly, out ICorDebugTypeEnum ppInterfacesEnum) { ppInterfacesEnum = default; return Native.NotImplemented; }
  }
}
