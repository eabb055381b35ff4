// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): plain SharpGen-style
// classes for the Threads COM interfaces. Each raw method returns an HRESULT; without a CLR behind the native
// pointer every call answers E_NOTIMPL (see Native), so callers take their failure paths.
using System;
using SharpGen.Runtime;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugThread : ComObject
  {
    public ICorDebugThread(IntPtr nativePtr) : base(nativePtr) { }
    public int GetProcess(out ICorDebugProcess ppProcess) { ppProcess = default; return Native.NotImplemented; }
    public int GetID(out uint pdwThreadId) { pdwThreadId = default; return Native.NotImplemented; }
    public int GetAppDomain(out ICorDebugAppDomain ppAppDomain) { ppAppDomain = default; return Native.NotImplemented; }
    public int GetDebugState(out CorDebugThreadState pState) { pState = default; return Native.NotImplemented; }
    public int GetUserState(out CorDebugUserState pState) { pState = default; return Native.NotImplemented; }
    public int GetCurrentException(out ICorDebugValue ppExceptionObject) { ppExceptionObject = default; return Native.NotImplemented; }
    public int CreateStepper(out ICorDebugStepper ppStepper) { ppStepper = default; return Native.NotImplemented; }
    public int EnumerateChains(out ICorDebugChainEnum ppChains) { ppChains = default; return Native.NotImplemented; }
    public int GetActiveFrame(out ICorDebugFrame ppFrame) { ppFrame = default; return Native.NotImplemented; }
    public int CreateEval(out ICorDebugEval ppEval) { ppEval = default; return Native.NotImplemented; }
    public int GetObject(out ICorDebugValue ppObject) { ppObject = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugThread3 : ComObject
  {
    public ICorDebugThread3(IntPtr nativePtr) : base(nativePtr) { }
    public int CreateStackWalk(out ICorDebugStackWalk ppStackWalk) { ppStackWalk = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugThread4 : ComObject
  {
    public ICorDebugThread4(IntPtr nativePtr) : base(nativePtr) { }
    public int GetCurrentCustomDebuggerNotification(out ICorDebugValue ppNotificationObject) { ppNotificationObject = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugStackWalk : ComObject
  {
    public ICorDebugStackWalk(IntPtr nativePtr) : base(nativePtr) { }
    public int GetFrame(out ICorDebugFrame pFrame) { pFrame = default; return Native.NotImplemented; }
    public int Next() { return Native.NotImplemented; }
  }

  public partial class ICorDebugChain : ComObject
  {
    public ICorDebugChain(IntPtr nativePtr) : base(nativePtr) { }
    public int IsManaged(out int pManaged) { pManaged = default; return Native.NotImplemented; }
    public int EnumerateFrames(out ICorDebugFrameEnum ppFrames) { ppFrames = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugChainEnum : ComObject
  {
    public ICorDebugChainEnum(IntPtr nativePtr) : base(nativePtr) { }
    public int Next(uint celt, ICorDebugChain[] values, out uint pceltFetched) { pceltFetched = default; return Native.NotImplemented; }
    public int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugFrameEnum : ComObject
  {
    public ICorDebugFrameEnum(IntPtr nativePtr) : base(nativePtr) { }
    public int Next(uint celt, ICorDebugFrame[] values, out uint pceltFetched) { pceltFetched = default; return Native.NotImplemented; }
    public int GetCount(out uint pcelt) { pcelt = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugStepper : ComObject
  {
    public ICorDebugStepper(IntPtr nativePtr) : base(nativePtr) { }
    public int IsActive(out bool pbActive) { pbActive = default; return Native.NotImplemented; }
    public int Deactivate() { return Native.NotImplemented; }
    public int SetUnmappedStopMask(CorDebugUnmappedStop mask) { return Native.NotImplemented; }
    public int Step(int bStepIn) { return Native.NotImplemented; }
    public int StepRange(int bStepIn, COR_DEBUG_STEP_RANGE[] ranges, uint cRangeCount) { return Native.NotImplemented; }
    public int StepOut() { return Native.NotImplemented; }
  }

  public partial class ICorDebugStepper2 : ComObject
  {
    public ICorDebugStepper2(IntPtr nativePtr) : base(nativePtr) { }
    public int SetJMC(bool fIsJMCStepper) { return Native.NotImplemented; }
  }

  public partial class ICorDebugEval : ComObject
  {
    public ICorDebugEval(IntPtr nativePtr) : base(nativePtr) { }
    public int CallFunction(ICorDebugFunction pFunction, uint nArgs, ICorDebugValue[] ppArgs) { return Native.NotImplemented; }
    public int NewObjectNoConstructor(ICorDebugClass pClass) { return Native.NotImplemented; }
    public int NewString(string @string) { return Native.NotImplemented; }
    public int NewArray(CorElementType elementType, ICorDebugClass pElementClass, uint rank, uint[] dims, uint[] lowBounds) { return Native.NotImplemented; }
    public int IsActive(out bool pbActive) { pbActive = default; return Native.NotImplemented; }
    public int Abort() { return Native.NotImplemented; }
    public int GetResult(out ICorDebugValue ppResult) { ppResult = default; return Native.NotImplemented; }
    public int GetThread(out ICorDebugThread ppThread) { ppThread = default; return Native.NotImplemented; }
    public int CreateValue(CorElementType elementType, ICorDebugClass pElementClass, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
  }

  public partial class ICorDebugEval2 : ComObject
  {
    public ICorDebugEval2(IntPtr nativePtr) : base(nativePtr) { }
    public int CallParameterizedFunction(ICorDebugFunction pFunction, uint nTypeArgs, ICorDebugType[] ppTypeArgs, uint nArgs, ICorDebugValue[] ppArgs) { return Native.NotImplemented; }
    public int CreateValueForType(ICorDebugType pType, out ICorDebugValue ppValue) { ppValue = default; return Native.NotImplemented; }
    public int NewParameterizedObject(ICorDebugFunction pConstructor, uint nTypeArgs, ICorDebugType[] ppTypeArgs, uint nArgs, ICorDebugValue[] ppArgs) { return Native.NotImplemented; }
    public int NewParameterizedObjectNoConstructor(ICorDebugClass pClass, uint nTypeArgs, ICorDebugType[] ppTypeArgs) { return Native.NotImplemented; }
    public int NewParameterizedArray(ICorDebugType pElementType, uint rank, uint[] dims, uint[] lowBounds) { return Native.NotImplemented; }
    public int RudeAbort() { return Native.NotImplemented; }
  }
}
