// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): plain SharpGen-style
// classes for the Frames COM interfaces. Each raw method returns an HRESULT and is virtual, so a value made by the debugger itself can answer it; without a CLR behind the native
// pointer every call answers E_NOTIMPL (see Native), so callers take their failure paths.
using System;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugFrame : ComObject
  {
    public ICorDebugFrame(IntPtr nativePtr) : base(nativePtr) { }
    /// <summary>
    /// Every raw method in this file returns Native.NotImplemented with default out values and
    /// never calls through the native pointer. This stub also has no GetCodeRange, GetCode,
    /// GetStackRange or CreateStepper, which the CLR's ICorDebugFrame provides.
    /// </summary>
    public virtual int GetChain(out ICorDebugChain ppChain) { ppChain = default; return Native.NotImplemented; }
    public virtual int GetFunction(out ICorDebugFunction ppFunction) { ppFunction = default; return Native.NotImplemented; }
    public virtual int GetFunctionToken(out uint pToken) { pToken = default; return Native.NotImplemented; }
    public virtual int GetCaller(out ICorDebugFrame ppFrame) { ppFrame = default; return Native.NotImplemented; }
    public virtual int GetCallee(out ICorDebugFrame ppFrame) { ppFrame = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugILFrame : ICorDebugFrame
  {
    public ICorDebugILFrame(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetIP(out uint pnOffset, out CorDebugMappingResult pMappingResult) { pnOffset = default; pMappingResult = default; return Native.NotImplemented; }
    public virtual int SetIP(uint nOffset) { return Native.NotImplemented; }
    public virtual int GetLocalVariable(int dwIndex, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int GetArgument(int dwIndex, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int EnumerateLocalVariables(out ICorDebugValueEnum ppValueEnum) { ppValueEnum = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugILFrame2 : ComObject
  {
    public ICorDebugILFrame2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int RemapFunction(uint newILOffset) { return Native.NotImplemented; }
    public virtual int EnumerateTypeParameters(out ICorDebugTypeEnum ppTyParEnum) { ppTyParEnum = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugILFrame3 : ComObject
  {
    public ICorDebugILFrame3(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetReturnValueForILOffset(uint ILoffset, out ICorDebugValue ppReturnValue) { ppReturnValue = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugNativeFrame : ICorDebugFrame
  {
    public ICorDebugNativeFrame(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetIP(out uint pnOffset) { pnOffset = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugInternalFrame : ICorDebugFrame
  {
    public ICorDebugInternalFrame(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetFrameType(out CorDebugInternalFrameType pType) { pType = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugValueEnum : ComObject
  {
    public ICorDebugValueEnum(IntPtr nativePtr) : base(nativePtr) { }
    /// <summary>
    /// This stub has only GetCount, while the CLR's value enumerator also has Next, Skip, Reset and
    /// Clone.
    /// </summary>
    public virtual int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }
}
