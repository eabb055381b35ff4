// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): plain SharpGen-style
// classes for the Threads COM interfaces. Each raw method returns an HRESULT and is virtual, so a value made by the debugger itself can answer it; without a CLR behind the native
// pointer every call answers E_NOTIMPL (see Native), so callers take their failure paths.
using System;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugThread : ComObject
  {
    public ICorDebugThread(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetProcess(out ICorDebugProcess ppProcess) { ppProcess = default; return Native.NotImplemented; }
    public virtual int GetID(out uint pdwThreadId) { pdwThreadId = default; return Native.NotImplemented; }
    public virtual int GetAppDomain(out ICorDebugAppDomain ppAppDomain) { ppAppDomain = default; return Native.NotImplemented; }
    public virtual int GetDebugState(out CorDebugThreadState pState) { pState = default; return Native.NotImplemented; }
    public virtual int GetUserState(out CorDebugUserState pState) { pState = default; return Native.NotImplemented; }
    public virtual int GetCurrentException(out ICorDebugValue ppExceptionObject) { ppExceptionObject = default; return Native.NotImplemented; }
    public virtual int CreateStepper(out ICorDebugStepper ppStepper) { ppStepper = default; return Native.NotImplemented; }
    public virtual int EnumerateChains(out ICorDebugChainEnum ppChains) { ppChains = default; return Native.NotImplemented; }
    public virtual int GetActiveFrame(out ICorDebugFrame ppFrame) { ppFrame = default; return Native.NotImplemented; }
    public virtual int CreateEval(out ICorDebugEval ppEval) { ppEval = default; return Native.NotImplemented; }
    public virtual int GetObject(out ICorDebugValue ppObject) { ppObject = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugThread3 : ComObject
  {
    public ICorDebugThread3(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int CreateStackWalk(out ICorDebugStackWalk ppStackWalk) { ppStackWalk = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugThread4 : ComObject
  {
    public ICorDebugThread4(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetCurrentCustomDebuggerNotification(out ICorDebugValue ppNotificationObject) { ppNotificationObject = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugStackWalk : ComObject
  {
    public ICorDebugStackWalk(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetFrame(out ICorDebugFrame pFrame) { pFrame = default; return Native.NotImplemented; }
    public virtual int Next() { return Native.NotImplemented; }
  }

  public partial class ICorDebugChain : ComObject
  {
    public ICorDebugChain(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int GetThread(out ICorDebugThread ppThread) { ppThread = default; return Native.NotImplemented; }
    public virtual int IsManaged(out int pManaged) { pManaged = default; return Native.NotImplemented; }
    public virtual int EnumerateFrames(out ICorDebugFrameEnum ppFrames) { ppFrames = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugChainEnum : ComObject
  {
    public ICorDebugChainEnum(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int Next(uint celt, ICorDebugChain[] values, out uint pceltFetched) { pceltFetched = default; return Native.NotImplemented; }
    public virtual int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugFrameEnum : ComObject
  {
    public ICorDebugFrameEnum(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int Next(uint celt, ICorDebugFrame[] values, out uint pceltFetched) { pceltFetched = default; return Native.NotImplemented; }
    public virtual int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugStepper : ComObject
  {
    public ICorDebugStepper(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int IsActive(out bool pbActive) { pbActive = default; return Native.NotImplemented; }
    public virtual int Deactivate() { return Native.NotImplemented; }
    public virtual int SetUnmappedStopMask(CorDebugUnmappedStop mask) { return Native.NotImplemented; }
    public virtual int Step(int bStepIn) { return Native.NotImplemented; }
    public virtual int StepRange(int bStepIn, COR_DEBUG_STEP_RANGE[] ranges, uint cRangeCount) { return Native.NotImplemented; }
    public virtual int StepOut() { return Native.NotImplemented; }
  }

  public partial class ICorDebugStepper2 : ComObject
  {
    public ICorDebugStepper2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int SetJMC(bool fIsJMCStepper) { return Native.NotImplemented; }
  }

  public partial class ICorDebugEval : ComObject
  {
    public ICorDebugEval(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int NewArray(CorElementType elementType, ICorDebugClass pElementClass, uint rank, uint[] dims, uint[] lowBounds) { return Native.NotImplemented; }
    public virtual int Abort() { return Native.NotImplemented; }
    public virtual int GetResult(out ICorDebugValue ppResult) { ppResult = default; return Native.NotImplemented; }
    public virtual int GetThread(out ICorDebugThread ppThread) { ppThread = default; return Native.NotImplemented; }
    public virtual int CreateValue(CorElementType elementType, ICorDebugClass pElementClass, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugEval2 : ComObject
  {
    public ICorDebugEval2(IntPtr nativePtr) : base(nativePtr) { }
    public virtual int CallParameterizedFunction(ICorDebugFunction pFunction, uint nTypeArgs, ICorDebugType[] ppTypeArgs, uint nArgs, ICorDebugValue[] ppArgs) { return Native.NotImplemented; }
    public virtual int CreateValueForType(ICorDebugType pType, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public virtual int NewParameterizedObjectNoConstructor(ICorDebugClass pClass, uint nTypeArgs, ICorDebugType[] ppTypeArgs) { return Native.NotImplemented; }
    public virtual int NewParameterizedArray(ICorDebugType pElementType, uint rank, uint[] dims, uint[] lowBounds) { return Native.NotImplemented; }
    public virtual int NewStringWithLength(string @string, uint uiLength) { return Native.NotImplemented; }
  }
}
