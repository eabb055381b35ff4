/*
 * Breakpoint manager for the CLR debugging API, built on the generic BreakpointsManager. Source
 * breakpoints become native function breakpoints, and catchpoints become bindings that belong to
 * no module. InsertBreakpoint resolves the method token to a function, gets its IL code and
 * creates a native breakpoint at the sequence point's IL offset. Each failing HRESULT becomes an
 * InsertionResult that carries a message. When a native breakpoint is hit,
 * ShouldContinueOnBreakpoint maps it back to the user breakpoint. The shared rules then decide
 * whether to stop, evaluating any condition on the thread that hit it.
 */
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Diagnostics;
using JetBrains.Interop.WinApi;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.Breakpoints
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorBreakpointsManager : BreakpointsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
  {
    /// <summary>
    /// HRESULT that HandleBreakpointFailure reports as an invalid breakpoint position. The
    /// unchecked cast lets a value with the high bit set be stored as a negative int.
    /// </summary>
    private const HResults InvalidBreakpointPositionHResult = (HResults) unchecked((int) 0x80131345);

    public CorDebuggerSession Session { get; }

    public CorBreakpointsManager(ILogger logger,
      [NotNull] IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule> appDomainsManager,
      [NotNull] CorDebuggerSession session, [NotNull] HeuristicPathResolver heuristicPathResolver)
      : base(logger, appDomainsManager, session, heuristicPathResolver)
    {
      Session = session;
    }

    [CanBeNull]
    public Breakpoint GetBreakpoint([NotNull] ICorDebugBreakpoint corBreakpoint)
    {
      var breakpointEvent = new DebuggerBreakEvent<ICorDebugBreakpoint>(corBreakpoint);

      return TryGetBreakEvent(breakpointEvent) as Breakpoint;
    }


    public bool ShouldContinueOnBreakpoint([NotNull] ICorDebugThread thread,
      [NotNull] ICorDebugBreakpoint corBreakpoint)
    {
      var breakpoint = GetBreakpoint(corBreakpoint);
      // Execution never stops for a native breakpoint that maps to no user breakpoint, nor for one
      // whose break event info is missing.
      if (breakpoint == null)
        return true;

      var breakEventInfo = GetBreakEventInfo(breakpoint);
      if (breakEventInfo == null)
        return true;

      var rawTid = thread.GetThreadId();
      // The condition evaluator runs expressions on the thread that hit the breakpoint.
      return BreakEventsUtil.ShouldContinueOnBreakpoint(breakpoint, rawTid, breakEventInfo,
        Session, conditionExpression => Session.EvaluateExpression(thread, conditionExpression, true, true), Logger);
    }

    protected override InsertionResult<ICorDebugModule>[] InsertBreakpoint(Breakpoint breakpoint, IManagedSymbolMethod method,
      IManagedSequencePoint sequencePoint, IModuleInfo<ICorDebugModule> moduleInfo)
    {
      var module = moduleInfo.Module;

      var function = module.GetFunctionFromToken(method.Token);

      var getCodeResult = (HResults) function.GetILCode(out var code);
      var response = HandleBreakpointFailure(getCodeResult);
      if (!response.Success)
        return new[] {new InsertionResult<ICorDebugModule>($"Could not get the IL Code of a Function to set a Breakpoint. {response.Message}")};

      var createBreakpointResult = (HResults) code.CreateBreakpoint((uint) sequencePoint.Offset, out var corDebugFunctionBreakpoint);
      response = HandleBreakpointFailure(createBreakpointResult);
      if (!response.Success)
        return new[] {new InsertionResult<ICorDebugModule>($"Could not create the breakpoint. {response.Message}")};
      // A success HRESULT is not enough on its own; a null out value is also returned as a failed
      // insertion.
      if (corDebugFunctionBreakpoint == null)
        return new[] { new InsertionResult<ICorDebugModule>("Failed to create ICorDebugFunctionBreakpoint")};

      LogBreakpointInserted(breakpoint, sequencePoint);

      // The binding lives only while both the user breakpoint and the module are alive, so
      // removing either one deactivates the native breakpoint.
      var lifetime = breakpoint.Lifetime.Intersect(moduleInfo.Lifetime);
      // The binding is marked internal only when the module has a symbol reader, that reader finds
      // the breakpoint's file and the document reports IsInternal. A missing reader or document
      // yields false.
      var breakpointEvent = new CorBindingBreakpoint(lifetime, Logger, module,
        corDebugFunctionBreakpoint, method.Token, sequencePoint.Offset,
        moduleInfo.Reader?.GetDocument(breakpoint.FileName)?.IsInternal() == true);

      return new InsertionResult<ICorDebugModule>(breakpointEvent).WrapInArray();
    }

    protected override InsertionResult<ICorDebugModule>[] InsertCatchpoint(Catchpoint catchpoint)
    {
      var breakpointEvent = new CorBindingCatchpoint(catchpoint);
      var insertionResult = new InsertionResult<ICorDebugModule>(breakpointEvent);

      return insertionResult.WrapInArray();
    }

    /// <summary>
    /// The module is ignored, so each module gets its own instance, and these instances compare
    /// equal through Equals.
    /// </summary>
    protected override InsertionResult<ICorDebugModule>[] InsertCatchpoint(Catchpoint catchpoint, IModuleInfo<ICorDebugModule> moduleInfo) =>
      InsertCatchpoint(catchpoint);

    public (bool Success, string Message) HandleBreakpointFailure(HResults hr)
    {
      if (hr.Succeeded())
        return (true, null);

      switch (hr)
      {
        case HResults.CORDBG_E_PROCESS_TERMINATED:
          return (false, "Process terminated");
        case HResults.CORDBG_E_CODE_NOT_AVAILABLE:
          return (false, "Module is not loaded");
        case InvalidBreakpointPositionHResult:
          return (false, "Invalid breakpoint position");
        default:
          // Only codes not declared in HResults are logged as errors. Declared codes without a
          // case get the message without logging.
          if (!typeof(HResults).IsEnumDefined((int) hr))
            Logger.Error(HResultHelpers.GetExceptionIfFailed((int) hr), "Unknown exception when setting breakpoint.");
          // The message comes from the exception built for this failed HRESULT, and
          // Assertion.NotNull guards against a null exception.
          return (false, Assertion.NotNull(HResultHelpers.GetExceptionIfFailed((int) hr), "It failed.").Message);
      }
    }
  }
}
