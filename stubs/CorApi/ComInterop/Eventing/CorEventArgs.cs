// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.Eventing): the event
// arguments that the managed callback hands to the debugger, one class per callback shape. Each keeps what
// it is given; Continue tells the dispatcher whether to resume the controller afterwards.
using SharpGen.Runtime.Win32;

namespace JetBrains.Debugger.CorApi.ComInterop.Eventing
{
  public enum ManagedCallbackType
  {
    Breakpoint, StepComplete, Break, EvalComplete, EvalException, CreateProcess, ExitProcess, CreateThread, ExitThread,
    LoadModule, UnloadModule, LoadClass, DebuggerError, LogMessage, CreateAppDomain, ExitAppDomain, LoadAssembly,
    UnloadAssembly, NameChange, UpdateModuleSymbols, FunctionRemapOpportunity, Exception2, FunctionRemapComplete,
    CustomNotification
  }

  public class CorEventArgs
  {
    public CorEventArgs(ICorDebugController controller)
    {
      Controller = controller;
      Continue = true;
    }

    public ICorDebugController Controller { get; }

    /// <summary>Whether the controller is resumed once the event is processed.</summary>
    public bool Continue { get; set; }

    public ManagedCallbackType CallbackType { get; set; }
  }

  public class CorProcessEventArgs : CorEventArgs
  {
    public CorProcessEventArgs(ICorDebugProcess process) : base(process) => Process = process;
    public ICorDebugProcess Process { get; }
  }

  public class CorAppDomainEventArgs : CorProcessEventArgs
  {
    public CorAppDomainEventArgs(ICorDebugProcess process, ICorDebugAppDomain appDomain) : base(process) => AppDomain = appDomain;
    public ICorDebugAppDomain AppDomain { get; }
  }

  public class CorAppDomainBaseEventArgs : CorEventArgs
  {
    public CorAppDomainBaseEventArgs(ICorDebugAppDomain appDomain) : base(appDomain) => AppDomain = appDomain;
    public ICorDebugAppDomain AppDomain { get; }
  }

  public class CorAssemblyEventArgs : CorAppDomainBaseEventArgs
  {
    public CorAssemblyEventArgs(ICorDebugAppDomain appDomain, ICorDebugAssembly assembly) : base(appDomain) => Assembly = assembly;
    public ICorDebugAssembly Assembly { get; }
  }

  public class CorModuleEventArgs : CorAppDomainBaseEventArgs
  {
    public CorModuleEventArgs(ICorDebugAppDomain appDomain, ICorDebugModule module) : base(appDomain) => Module = module;
    public ICorDebugModule Module { get; }
  }

  public class CorClassEventArgs : CorAppDomainBaseEventArgs
  {
    public CorClassEventArgs(ICorDebugAppDomain appDomain, ICorDebugClass @class) : base(appDomain) => Class = @class;
    public ICorDebugClass Class { get; }
  }

  public class CorUpdateModuleSymbolsEventArgs : CorModuleEventArgs
  {
    public CorUpdateModuleSymbolsEventArgs(ICorDebugAppDomain appDomain, ICorDebugModule module, IStream stream) : base(appDomain, module) => Stream = stream;
    public IStream Stream { get; }
  }

  public class CorThreadEventArgs : CorAppDomainBaseEventArgs
  {
    public CorThreadEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread) : base(appDomain) => Thread = thread;
    public ICorDebugThread Thread { get; }
  }

  public class CorBreakpointEventArgs : CorThreadEventArgs
  {
    public CorBreakpointEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugBreakpoint breakpoint) : base(appDomain, thread) => Breakpoint = breakpoint;
    public ICorDebugBreakpoint Breakpoint { get; }
  }

  public class CorStepCompleteEventArgs : CorThreadEventArgs
  {
    public CorStepCompleteEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugStepper stepper, CorDebugStepReason stepReason)
      : base(appDomain, thread)
    {
      Stepper = stepper;
      StepReason = stepReason;
    }

    public ICorDebugStepper Stepper { get; }
    public CorDebugStepReason StepReason { get; }
  }

  public class CorEvalEventArgs : CorThreadEventArgs
  {
    public CorEvalEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugEval eval) : base(appDomain, thread) => Eval = eval;
    public ICorDebugEval Eval { get; }
  }

  public class CorLogMessageEventArgs : CorThreadEventArgs
  {
    public CorLogMessageEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, int level, string logSwitchName, string message)
      : base(appDomain, thread)
    {
      Level = level;
      LogSwitchName = logSwitchName;
      Message = message;
    }

    public int Level { get; }
    public string LogSwitchName { get; }
    public string Message { get; }
  }

  public class CorException2EventArgs : CorThreadEventArgs
  {
    public CorException2EventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugFrame frame, uint offset,
      CorDebugExceptionCallbackType eventType, uint flags) : base(appDomain, thread)
    {
      Frame = frame;
      Offset = offset;
      EventType = eventType;
      Flags = flags;
    }

    public ICorDebugFrame Frame { get; }
    public uint Offset { get; }
    public CorDebugExceptionCallbackType EventType { get; }
    public uint Flags { get; }
  }

  public class CorCustomNotificationEventArg : CorThreadEventArgs
  {
    public CorCustomNotificationEventArg(ICorDebugAppDomain appDomain, ICorDebugThread thread) : base(appDomain, thread)
    {
    }
  }

  public class CorFunctionRemapOpportunityEventArgs : CorThreadEventArgs
  {
    public CorFunctionRemapOpportunityEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugFunction oldFunction,
      ICorDebugFunction newFunction, int oldILOffset) : base(appDomain, thread)
    {
      OldFunction = oldFunction;
      NewFunction = newFunction;
      OldILOffset = oldILOffset;
    }

    public ICorDebugFunction OldFunction { get; }
    public ICorDebugFunction NewFunction { get; }
    public int OldILOffset { get; }
  }

  public class CorFunctionRemapCompleteEventArgs : CorThreadEventArgs
  {
    public CorFunctionRemapCompleteEventArgs(ICorDebugAppDomain appDomain, ICorDebugThread thread, ICorDebugFunction function) : base(appDomain, thread) => Function = function;
    public ICorDebugFunction Function { get; }
  }

  public class CorDebuggerErrorEventArgs : CorProcessEventArgs
  {
    public CorDebuggerErrorEventArgs(ICorDebugProcess process, int hResult, uint errorCode) : base(process)
    {
      HResult = hResult;
      ErrorCode = errorCode;
    }

    public int HResult { get; }
    public uint ErrorCode { get; }
  }
}
