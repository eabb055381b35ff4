// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): plain SharpGen-style
// classes for the Code COM interfaces. Each raw method returns an HRESULT and is virtual, so a value made by the debugger itself can answer it; without a CLR behind the native
// pointer every call answers E_NOTIMPL (see Native), so callers take their failure paths.
using System;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugFunction : ComObject
  {
    public ICorDebugFunction(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetModule(out ICorDebugModule ppModule) { ppModule = default; return Native.NotImplemented; }
    public virtual int GetClass(out ICorDebugClass ppClass) { ppClass = default; return Native.NotImplemented; }
    public virtual int GetToken(out uint pMethodDef) { pMethodDef = default; return Native.NotImplemented; }
    public virtual int GetILCode(out ICorDebugCode ppCode) { ppCode = default; return Native.NotImplemented; }
    public virtual int GetNativeCode(out ICorDebugCode ppCode) { ppCode = default; return Native.NotImplemented; }
    public virtual int GetLocalVarSigToken(out uint pmdSig) { pmdSig = default; return Native.NotImplemented; }
    public virtual int GetCurrentVersionNumber(out uint pnCurrentVersion) { pnCurrentVersion = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugFunction2 : ComObject
  {
    public ICorDebugFunction2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetVersionNumber(out uint pnVersion) { pnVersion = default; return Native.NotImplemented; }
    public virtual int GetJMCStatus(out bool pbIsJustMyCode) { pbIsJustMyCode = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugCode : ComObject
  {
    public ICorDebugCode(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetSize(out uint pcBytes) { pcBytes = default; return Native.NotImplemented; }
    public virtual int CreateBreakpoint(uint offset, out ICorDebugFunctionBreakpoint ppBreakpoint) { ppBreakpoint = default; return Native.NotImplemented; }
    /// <summary>
    /// GetCode leaves the buffer as given and reports a size of zero, whereas
    /// ICorDebugCode::GetCode copies the code bytes into it.
    /// </summary>
    public virtual int GetCode(uint startOffset, uint endOffset, uint cBufferAlloc, byte[] buffer, out uint pcBufferSize) { pcBufferSize = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugCode3 : ComObject
  {
    public ICorDebugCode3(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetReturnValueLiveOffset(uint ILoffset, uint bufferSize, out uint pFetched, uint[] pOffsets) { pFetched = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugClass : ComObject
  {
    public ICorDebugClass(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetModule(out ICorDebugModule pModule) { pModule = default; return Native.NotImplemented; }
    public virtual int GetToken(out uint pTypeDef) { pTypeDef = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugClass2 : ComObject
  {
    public ICorDebugClass2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetParameterizedType(CorElementType elementType, uint nTypeArgs, ICorDebugType[] ppTypeArgs, out ICorDebugType ppType) { ppType = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugBreakpoint : ComObject
  {
    public ICorDebugBreakpoint(IntPtr nativePtr) : base(nativePtr) { }
    /// <summary>
    /// bActive is ignored, so the breakpoint's state never changes here, while
    /// ICorDebugBreakpoint::Activate turns it on or off.
    /// </summary>
    public virtual int Activate(bool bActive) { return Native.NotImplemented; }
    public virtual int IsActive(out bool pbActive) { pbActive = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugFunctionBreakpoint : ICorDebugBreakpoint
  {
    public ICorDebugFunctionBreakpoint(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetFunction(out ICorDebugFunction ppFunction) { ppFunction = default; return Native.NotImplemented; }
  }
}
