/*
 * Runs a debugging session on top of ICorDebug. Subclasses start the process, attach or open a
 * dump, then call SetICorDebug and SetICorDebugProcess. From then on, runtime callbacks go to the
 * injected event processor, and the execution-control overrides drive the process, the stepper and
 * the threads manager. Each resume of the process raises the debuggee timestamp and drops cached
 * handles and threads. Function evaluations are serialized by one lock: each creates an eval on a
 * stopped thread, registers a CorEvalSink for the event processor to complete, suspends the other
 * threads, continues, and blocks until the sink is signalled, times out or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Common;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.EvaluatorExceptions;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Breakpoints;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.CorDebugThreadTools;
using Mono.Debugging.Win32.Enc;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.RuntimeEventProcessing;
using Mono.Debugging.Win32.Steppers.Impl;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// The ICorDebug session: owns the ICorDebug and the debuggee process, hands the runtime's callbacks to the
  /// event processor, and runs function evaluations on a stopped thread.
  /// </summary>
  public abstract class CorDebuggerSession : DebuggerSession<CorEvaluationContext, ICorDebugType, ICorValue>, IDebuggeeTimeStamp
  {
    /// <summary>
    /// Set in the debuggee's environment to turn the Windows debug heap off.
    /// </summary>
    public const string NoDebugHeapEnv = "_NO_DEBUG_HEAP";

    /// <summary>
    /// Serializes RuntimeInvoke and RunEval. lock is reentrant, so a nested call on the same thread
    /// gets in, and myEvaluationDepth counts the levels.
    /// </summary>
    private readonly object myEvaluationLock = new object();
    /// <summary>
    /// Sinks of the evaluations in flight. The list has its own lock, so other threads can read it
    /// while an evaluation holds myEvaluationLock.
    /// </summary>
    private readonly List<CorEvalSink> mySinks = new List<CorEvalSink>();
    private readonly CorDebugHeapViewManager myHeapViewManager;
    private ICorDebug myCorDebug;
    /// <summary>
    /// Set by SetCanTerminateCorDebug. Until then TerminateCorDebug does nothing.
    /// </summary>
    private bool myCanTerminateCorDebug;
    /// <summary>
    /// Raised for the span of each evaluation. Any nonzero value makes IsEvaluating true.
    /// </summary>
    private int myEvaluationDepth;
    /// <summary>
    /// Kept from SetICorDebugProcess, so GetProcessInfo never has to touch the COM process.
    /// </summary>
    private uint myProcessId;

    protected CorDebuggerSession(
      Lifetime lifetime,
      [NotNull] ILogger logger,
      [NotNull] IExpressionRangeProvider expressionRangeProvider,
      [NotNull] ISourceHashCheckerProvider hashCheckerProvider,
      [NotNull] IRazorFilePathResolverManager razorPathResolverManager,
      [NotNull] IStackWalkerFactory stackWalkerFactory) : base(logger)
    {
      Lifetime = lifetime;
      ExpressionRangeProvider = expressionRangeProvider;
      RazorPathResolverManager = razorPathResolverManager;
      StackWalkerFactory = stackWalkerFactory;
      HashChecker = hashCheckerProvider.GetSourceHashChecker();
      SymbolReaderFactory = new SymManagedReaderFactory(lifetime);
      HelperThreadExecutor = new DebuggerHelperThreadExecutor(lifetime);
      ActiveStatementsRemappingManager = new ActiveStatementsRemappingManager();
      myHeapViewManager = new CorDebugHeapViewManager(this, logger);
      // ICorDebug is terminated when the lifetime ends, but only if termination was allowed by
      // then.
      lifetime.OnTermination(TerminateCorDebug);
    }

    public Lifetime Lifetime { get; }
    public IExpressionRangeProvider ExpressionRangeProvider { get; }
    public IRazorFilePathResolverManager RazorPathResolverManager { get; }
    public IStackWalkerFactory StackWalkerFactory { get; }
    public DebuggerHelperThreadExecutor HelperThreadExecutor { get; }
    public ActiveStatementsRemappingManager ActiveStatementsRemappingManager { get; }

    /// <summary>
    /// Injected after construction. SetICorDebug's callback reads EventProcessor at every event, so
    /// it has to be set before the runtime raises any.
    /// </summary>
    [Injected] public CorRuntimeEventProcessor EventProcessor { get; set; }
    [Injected] public CorAppDomainsManager AppDomainsManager { get; set; }
    [Injected] public ModuleMetadataStorage MetadataStorage { get; set; }
    [Injected] public IThreadsManager<ICorDebugThread> ThreadsManager { get; set; }
    [Injected] public CorStepper Stepper { get; set; }
    [Injected] public CorSmartStepIntoHandler SmartStepIntoHandler { get; set; }
    [Injected] public CorSmartStepIntoProvider SmartStepIntoProvider { get; set; }
    [Injected] public EncDeltaApplier EncDeltaApplier { get; set; }

    public new CorObjectAdaptor Adapter => (CorObjectAdaptor) base.Adapter;
    public new CorDebuggingHelper DebuggingHelper => (CorDebuggingHelper) base.DebuggingHelper;
    public new CorBreakpointsManager BreakpointsManager => (CorBreakpointsManager) base.BreakpointsManager;

    /// <summary>
    /// Null until SetICorDebugProcess runs.
    /// </summary>
    [CanBeNull] public ICorDebugProcess CorProcess { get; private set; }

    /// <summary>
    /// Fired when the debuggee tells that the evaluating thread waits for another thread.
    /// </summary>
    public ISignal<ICorDebugThread> CrossThreadDependencyNotified { get; } = new Signal<ICorDebugThread>();

    public override bool IsEvaluating => myEvaluationDepth > 0;
    public override bool CanPause => true;
    public override bool CanSetNextStatement => true;
    public override bool CanFetchHeapInfo => myHeapViewManager.CanFetchHeapInfo();

    /// <summary>
    /// While a function evaluation runs, the debuggee's stop events belong to it and are let through.
    /// </summary>
    public bool IsEvaluatingUnderLock() => IsEvaluating;

    /// <summary>
    /// Any value read under the old timestamp is treated as out of date.
    /// </summary>
    public void IncrementDebuggeeTimestamp() => UpdateDebuggeeTimestamp();

    /// <summary>
    /// Only STA threads are rejected; every other apartment state passes.
    /// </summary>
    public static void AssertMTA()
    {
      if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        throw new InvalidOperationException("ICorDebug must be called from an MTA thread");
    }

    #region Starting

    /// <summary>
    /// Options are stored before OnRun, because SetICorDebugProcess reads Options.DebugKind.
    /// </summary>
    public override void Run(DebuggerStartInfo startInfo, IDebuggerSessionOptions options)
    {
      Options = options;
      OnRun(startInfo);
    }

    public override void AttachToProcess(ProcessInfo proc, IDebuggerSessionOptions options)
    {
      Options = options;
      // The attached flag is set before OnAttachToProcess runs.
      AttachedToProcess = true;
      OnAttachToProcess(proc);
    }

    public override void DebugDump(IDebuggerSessionOptions options, DebugDumpStartInfo startInfo)
    {
      Options = options;
      OnDebugDump(startInfo);
    }

    protected abstract void OnRun([NotNull] DebuggerStartInfo startInfo);

    protected abstract void OnAttachToProcess([NotNull] ProcessInfo processInfo);

    /// <summary>
    /// Attaches by id alone; the rest of the ProcessInfo is null.
    /// </summary>
    protected virtual void OnAttachToProcess(long processId) => OnAttachToProcess(new ProcessInfo(processId, null));

    public abstract void OnDebugDump([NotNull] DebugDumpStartInfo startInfo);

    /// <summary>
    /// Where the started program's output goes: to the session's target output, unless it runs in its own console.
    /// </summary>
    [CanBeNull]
    protected CorDebugOutputRedirection OnRun_SelectOutputRedirection([NotNull] DebuggerStartInfo startInfo)
    {
      // When the program runs in its own console, no redirection is made. Otherwise the first sink
      // passes false and the second true to OnTargetOutput, which keeps the two output streams
      // apart.
      if (startInfo.UseExternalConsole) return null;
      return new CorDebugOutputRedirection(text => OnTargetOutput(false, text), text => OnTargetOutput(true, text));
    }

    /// <summary>
    /// Takes the ICorDebug, initializes it and hands the runtime's callbacks to the event processor.
    /// </summary>
    protected void SetICorDebug([NotNull] ICorDebug corDebug)
    {
      myCorDebug = corDebug;
      // Initialize runs before the managed handler is set.
      corDebug.Initialize().AssertSucceeded("ICorDebug.Initialize()");
      // The callback passes each event to the processor and returns its result to COM as an int.
      corDebug.SetManagedHandler(new CorManagedCallback((type, args) => (int) EventProcessor.OnEvent(type, args)))
        .AssertSucceeded("ICorDebug.SetManagedHandler()");
      // A newly set ICorDebug cannot be terminated until the session allows it again.
      myCanTerminateCorDebug = false;
    }

    protected void SetICorDebugProcess([NotNull] ICorDebugProcess process)
    {
      CorProcess = process;
      myProcessId = process.GetID();
      IsConnected = true;
      // A dump never runs, so a dump session starts out stopped.
      IsRunning = Options.DebugKind != DebugKind.Dump;
      myHeapViewManager.InitWithProcess(process);
    }

    protected void CorDebugAttachPid(uint processId)
    {
      // Passing false attaches for managed debugging only, without the native (win32) attach.
      myCorDebug.DebugActiveProcess(processId, false, out var process).AssertSucceeded("ICorDebug.DebugActiveProcess()");
      SetICorDebugProcess(process);
    }

    /// <summary>
    /// Called once the process has exited: the ICorDebug may now be terminated.
    /// </summary>
    public void SetCanTerminateCorDebug() => myCanTerminateCorDebug = true;

    private void TerminateCorDebug()
    {
      // Runs at most once in effect: Terminate clears the field, so any later call returns early.
      if (myCorDebug == null || !myCanTerminateCorDebug) return;
      myCorDebug.Terminate();
      myCorDebug = null;
    }

    /// <summary>
    /// The runtime created the process: the session is started.
    /// </summary>
    public void OnStarted()
    {
      // The session is marked connected and running before the events are raised, so handlers see
      // the started state.
      IsConnected = true;
      IsRunning = true;
      RaiseTargetStarted();
      OnTargetEvent(new TargetEventArgs(TargetEventType.TargetReady) {Process = GetProcessInfo()});
    }

    public override ProcessInfo GetProcessInfo() => new ProcessInfo(myProcessId, null);

    #endregion

    #region Execution control

    public override IThread ActiveThread => ThreadsManager?.ActiveThread;

    public override void SetActiveThread(long id) => ThreadsManager.SetActiveThread(id);

    public override IReadOnlyList<IThread> GetThreads() => ThreadsManager.Threads;

    /// <summary>
    /// The process runs again: values, handles and threads read while it was stopped are out of date.
    /// </summary>
    public void ResetTimeStampHandlesAndThreads()
    {
      // The timestamp goes up first, and everything read under the old one counts as stale.
      IncrementDebuggeeTimestamp();
      ObjectIdManager?.RefreshHandles();
      (ThreadsManager as ThreadsManager<ICorDebugThread>)?.Clear();
    }

    public override void Continue()
    {
      ResetTimeStampHandlesAndThreads();
      IsRunning = true;
      // IsRunning is set before the continue, so events that arrive during it already see a
      // running session.
      CorProcess.ContinueAllThreadsWithTimeStamp(this);
    }

    public override void Stop()
    {
      // After the stop, the first thread the process lists becomes active. A process with no
      // threads reports the interrupt without a thread.
      CorProcess.Stop(0).AssertSucceeded("CorProcess.Stop(0)");
      IsRunning = false;
      var thread = CorProcess.GetThreads().FirstOrDefault();
      if (thread != null) ThreadsManager.SetActiveThread(thread);
      OnTargetEvent(new TargetEventArgs(TargetEventType.TargetInterrupted)
      {
        Process = GetProcessInfo(), Thread = thread == null ? null : ThreadsManager.GetThread(thread), IsStopEvent = true
      });
    }

    public override void Exit()
    {
      // Termination is allowed first, so the end of the lifetime can release ICorDebug after the
      // process is killed.
      SetCanTerminateCorDebug();
      CorProcess?.Terminate(0);
    }

    public override void Detach()
    {
      // Break events and steppers are cleared before the stop and detach, so none stay set in the
      // debuggee.
      BreakpointsManager?.DeactivateBreakEvents();
      Stepper.DeactivateAll();
      CorProcess?.Stop(0);
      CorProcess?.Detach().AssertSucceeded("CorProcess.Detach()");
      SetCanTerminateCorDebug();
      OnTargetEvent(new TargetEventArgs(TargetEventType.TargetExited));
    }

    /// <summary>
    /// Instruction steps use the same line steps: the Next variants step over, the Step variants
    /// step into.
    /// </summary>
    public override void NextLine() => Step(false);
    public override void StepLine() => Step(true);
    public override void NextInstruction() => Step(false);
    public override void StepInstruction() => Step(true);

    public override void StepOut()
    {
      Stepper.SetActiveThread(ActiveCorThread());
      IsRunning = true;
      Stepper.StepOutActiveThread();
    }

    private void Step(bool isInto)
    {
      Stepper.SetActiveThread(ActiveCorThread());
      IsRunning = true;
      Stepper.StepActiveThread(isInto);
    }

    public override void SmartStepLine(SmartStepIntoInfo info)
    {
      var thread = ActiveCorThread();
      IsRunning = true;
      // Steps with a temporary stepper for this thread, built into its own step context.
      SmartStepIntoHandler.SmartStepInto(CorStepContext.CreateStepContext(this, thread, Stepper.GetTempStepper(thread)), info);
    }

    public override SmartStepIntoInfo GetSmartStepIntoInfo() => SmartStepIntoProvider.GetSmartStepIntoInfo(ActiveThread.Id);

    public override void SetNextStatement(IUserDebugPath fileName, int line, int column, bool raiseNotification = true)
    {
      var (frame, method) = ActiveCorThread().GetActiveFrameInformation(this);
      var sequencePoint = method.SequencePoints.FirstOrDefault(x => !x.IsHidden && x.StartLine == line && (column <= 0 || x.StartColumn <= column))
                          ?? method.SequencePoints.FirstOrDefault(x => !x.IsHidden && x.StartLine >= line)
                          ?? throw new NotSupportedException($"No code at line {line}");
      SetNextStatement(sequencePoint.Offset, raiseNotification);
    }

    public override int SetNextStatement(int ilOffset, bool raiseNotification = true)
    {
      var thread = ActiveCorThread();
      var (frame, _) = thread.GetActiveFrameInformation(this);
      // Moves the IP of the active frame. Values read before the move are stale, so handles and
      // threads are reset and the thread is made active again.
      frame.SetIP((uint) ilOffset).AssertSucceeded("frame.SetIP(offset)");
      ResetTimeStampHandlesAndThreads();
      ThreadsManager.SetActiveThread(thread);
      // Passing false moves the IP without raising a stop event.
      if (raiseNotification)
        OnTargetEvent(new TargetEventArgs(TargetEventType.TargetStopped) {Process = GetProcessInfo(), Thread = ThreadsManager.GetThread(thread), IsStopEvent = true});
      return ilOffset;
    }

    [NotNull]
    private ICorDebugThread ActiveCorThread() =>
      ThreadsManager.ActiveThread?.Thread ?? throw new InvalidOperationException("Active thread was not set");

    #endregion

    #region Heap, edit and continue

    public override void FetchHeapClassInfos(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError, CancellationToken token) =>
      myHeapViewManager.FetchClassInfosCount(onFetched, onError, token);

    public override List<ObjectValue> GetClassInstances(string className, long from, long count) =>
      myHeapViewManager.GetClassInstances(className, from, count);

    public override bool ApplyDelta(EnCDelta delta, out string message) => EncDeltaApplier.ApplyDeltaIfNeeded(delta, out message);

    public override bool EnabledEncPauseMode(Lifetime lifetime) => EncDeltaApplier.EnabledEncPauseMode(lifetime);

    /// <summary>
    /// One active statement for each IL frame of every thread; the top frame is the leaf one.
    /// </summary>
    public override Task<IReadOnlyCollection<ActiveStatement>> GetActiveStatements(CancellationToken token)
    {
      var result = new List<ActiveStatement>();
      // Cancellation is checked once per thread, not once per frame.
      foreach (var thread in CorProcess.GetThreads())
      {
        token.ThrowIfCancellationRequested();
        var threadId = thread.GetThreadId();
        var frames = StackWalkerFactory.CreateStackWalker(Options.DebugKind.ToWalkerType()).Walk(thread);
        for (var i = 0; i < frames.Count; i++)
        {
          // Frames that are not IL are skipped but still count in the index. So i == 0 marks the
          // leaf only when the top frame is an IL frame.
          if (!(frames[i].QI<ICorDebugILFrame>() is { } ilFrame)) continue;
          var statement = new ActiveStatementsBuilder(this, ilFrame, threadId, i == 0).Build();
          if (statement != null) result.Add(statement);
        }
      }
      // All the work is synchronous, so the returned task has already completed.
      return Task.FromResult<IReadOnlyCollection<ActiveStatement>>(result);
    }

    /// <summary>
    /// The metadata and symbol bytes of the loaded module with the MVID; null when none is loaded.
    /// </summary>
    public override Task<MetadataAndPdbHolderHolder> GetMetadataAndPdb(Guid mvid)
    {
      // The first module with the MVID across all app domains; a module loaded into several
      // domains gives the first one found.
      var moduleInfo = AppDomainsManager.GetAllModules().FirstOrDefault(x => x.Mvid == mvid);
      var metadata = moduleInfo?.Metadata;
      if (metadata == null) return Task.FromResult<MetadataAndPdbHolderHolder>(null);
      // The PDB is looked for only beside the assembly, under the same name with .pdb. If that
      // file is missing, the PDB bytes are null but the metadata is still returned.
      var pdb = metadata.AssemblyLocation?.ChangeExtension(".pdb");
      var pdbBytes = pdb != null && pdb.ExistsFile ? pdb.ReadAllBytes() : null;
      return Task.FromResult(new MetadataAndPdbHolderHolder(mvid, metadata.Bytes, pdbBytes));
    }

    #endregion

    #region Symbols and metadata

    [CanBeNull]
    public IManagedSymbolReader GetReaderForModule([NotNull] ICorDebugModule module, bool canGetDebugInfoFromHost = false, bool forceGetExternalReader = false)
    {
      var moduleInfo = AppDomainsManager.GetOrCreateModuleInfo(module);
      // A cached reader is returned as is. With neither flag set, a module without a reader gets
      // null, and no reader is created.
      if (moduleInfo.Reader != null || !(canGetDebugInfoFromHost || forceGetExternalReader)) return moduleInfo.Reader;
      var location = moduleInfo.Metadata?.AssemblyLocation;
      if (location.IsNullOrEmpty()) return null;
      var metadataImport = MetadataImportHolderUtil.CreateMetadataImportHolderSafe(moduleInfo.Lifetime, module, moduleInfo.Metadata, Logger);
      // The created reader is cached on the module info even when it is null, so a later call with
      // a flag tries again.
      return moduleInfo.Reader = SymbolReaderFactory.CreateManagedSymbolReaderForAssembly(moduleInfo.Lifetime, location, SymbolsKind,
        metadataImport, PathResolutionManager)?.Reader;
    }

    [CanBeNull]
    public IMetadataAssemblyInternals GetMetadataForModule([NotNull] ICorDebugModule module) => MetadataStorage.GetMetadataForModule(module);

    /// <summary>
    /// Either attribute is enough for a method to count as compiler generated.
    /// </summary>
    public bool IsCompilerGenerated([CanBeNull] MethodSpecification method) =>
      method != null && MetadataUtil.HasAttributeOfTypes(method.Method, typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute),
        typeof(System.Diagnostics.DebuggerHiddenAttribute));

    /// <summary>
    /// Needs both the special-name flag and a get_, set_ or op_ prefix, so event add_ and remove_
    /// accessors do not count.
    /// </summary>
    public bool IsPropertyOrOperatorMethod([CanBeNull] MethodSpecification method) =>
      method != null && method.Method.IsSpecialName && (method.Method.Name.StartsWith("get_") || method.Method.Name.StartsWith("set_") || method.Method.Name.StartsWith("op_"));

    /// <summary>
    /// A step into a method marked to be stepped through or hidden goes on.
    /// </summary>
    public bool ContinueOnStepIn([CanBeNull] MethodSpecification method) =>
      method != null && (method.ShouldStepThrough() || MetadataUtil.HasAttributeOfTypes(method.Method, typeof(System.Diagnostics.DebuggerHiddenAttribute)));

    [CanBeNull]
    public Catchpoint GetCatchpoint([NotNull] CorException2EventArgs e)
    {
      // When GetCurrentException fails, there is no exception and so no catchpoint.
      var exception = e.Thread.GetCurrentException(out var value) < 0 ? null : value;
      var type = exception?.GetExactType();
      // Walks from the exception's exact type up through its base types. E.g. an
      // ArgumentNullException with a catchpoint only on System.ArgumentException: the exact type
      // finds none, and the base type's catchpoint matches only if IncludeSubclasses is set.
      for (var metadataType = type == null ? null : CorMetadataUtil.GetMetadataType(type, this); metadataType != null; metadataType = metadataType.GetBaseType())
      {
        var catchpoint = BreakpointsManager.BreakEvents.OfType<Catchpoint>().FirstOrDefault(x => x.ExceptionName == metadataType.FullName);
        // A catchpoint found on a base type without IncludeSubclasses is passed over and the walk
        // goes on upward, so a higher catchpoint with IncludeSubclasses can still match.
        if (catchpoint != null && (catchpoint.IncludeSubclasses || metadataType == CorMetadataUtil.GetMetadataType(type, this)))
          return catchpoint;
      }
      return null;
    }

    #endregion

    #region Evaluation

    [NotNull]
    public CorEvaluationContext CreateContext([NotNull] ICorDebugThread thread)
    {
      // The cast expects the thread's call stack to hold ICorDebug frames.
      var frame = (IStackFrame<ICorDebugFrame>) ThreadsManager.GetThread(thread).CallStack.TopFrame;
      return new CorEvaluationContext(this, frame, EvaluationOptions, true);
    }

    /// <summary>
    /// The value text of the expression in the thread's top frame, as a breakpoint condition or log message needs it.
    /// </summary>
    public string EvaluateExpression([NotNull] ICorDebugThread thread, [NotNull] EvaluationExpression expression, bool allowTargetInvoke, bool allowMethodEvaluation)
    {
      // Works on a clone, so the per-call flags and imports leave the session's shared options
      // unchanged.
      var options = EvaluationOptions.Clone();
      options.AllowTargetInvoke = allowTargetInvoke;
      options.AllowMethodEvaluation = allowMethodEvaluation;
      options.NamespaceImports = expression.ImportsList;
      var frame = ThreadsManager.GetThread(thread).CallStack.TopFrame;
      // Null when the thread has no top frame or the expression gives no value.
      return frame?.GetExpressionValue(expression.Expression, options)?.Value;
    }

    public IEnumerable<CorEvalSink> GetSinks()
    {
      // Returns a copy, so callers iterate without the lock while evaluations add and remove
      // sinks.
      lock (mySinks)
        return mySinks.ToArray();
    }

    /// <summary>
    /// The process exited while an evaluation waited for its end: every waiting evaluation is released.
    /// </summary>
    public void NotifyExitDuringEval()
    {
      foreach (var sink in GetSinks())
        sink.ProcessExited();
    }

    /// <summary>
    /// Calls the function (or creates an instance of the class) on the context's thread and waits for the result.
    /// Only that thread runs unless the options let the others run too.
    /// </summary>
    public ICorDebugValue RuntimeInvoke([NotNull] CorEvaluationContext ctx, CorMethodCall.FunctionOrClass target,
      [NotNull] ICorDebugType[] typeArgs, [CanBeNull] ICorDebugValue thisObj, [NotNull] ICorDebugValue[] args)
    {
      ctx.AssertMethodEvaluationAllowed();
      AssertMTA();
      // The this object goes first in the argument list, ahead of the others.
      var allArgs = thisObj == null ? args : new[] {thisObj}.Concat(args).ToArray();
      lock (myEvaluationLock)
      {
        var eval = ctx.Thread.CreateEval();
        var eval2 = eval.QIStrong<ICorDebugEval2>();
        var sink = new CorEvalSink(eval);
        lock (mySinks) mySinks.Add(sink);
        // The depth is raised while the sink is registered, so stop events during the eval are
        // seen as part of it.
        myEvaluationDepth++;
        try
        {
          // The nested lifetime limits the cross-thread subscription to this evaluation. It ends
          // on return and on exception alike.
          using (var lifetime = Lifetime.CreateNested())
          {
            CrossThreadDependencyNotified.Advise(lifetime.Lifetime, thread =>
            {
              // The option is read when the notification comes. With it off, the eval is aborted
              // and fails with CrossThreadDependencyRejectedException.
              if (!ctx.Options.AllowInvokeWithCrossThreadDependency) sink.RejectCrossThreadDependency();
            });

            // With no function, the class is instantiated without running any constructor.
            if (target.Function != null)
              eval2.CallParameterizedFunction(target.Function, (uint) typeArgs.Length, typeArgs, (uint) allArgs.Length, allArgs)
                .AssertSucceeded("eval.CallParameterizedFunction()");
            else
              eval2.NewParameterizedObjectNoConstructor(target.Class, (uint) typeArgs.Length, typeArgs)
                .AssertSucceeded("eval.NewParameterizedObjectNoConstructor()");

            // Every other thread is suspended before the continue, so only ctx.Thread runs the
            // eval.
            CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_SUSPEND, ctx.Thread).AssertSucceeded("SetAllThreadsDebugState()");
            CorProcess.ContinueWithTimeStamp(this).AssertSucceeded("CorProcess.Continue()");
            // Blocks the caller until the sink is signalled. A timeout aborts the eval and throws,
            // and cancelling the token throws OperationCanceledException from the wait.
            return sink.WaitForResult(ctx.Options.EvaluationTimeout, ctx.CancellationToken);
          }
        }
        finally
        {
          // Cleanup runs on every outcome. Threads are set back to running unless the process has
          // already exited.
          myEvaluationDepth--;
          lock (mySinks) mySinks.Remove(sink);
          if (!HasExited)
            CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_RUN, null);
        }
      }
    }

    [NotNull]
    public ICorDebugValue NewString([NotNull] CorEvaluationContext ctx, [NotNull] string value) =>
      RunEval(ctx, eval => eval.QIStrong<ICorDebugEval2>().NewStringWithLength(value, (uint) value.Length));

    [NotNull]
    public ICorDebugValue NewArray([NotNull] CorEvaluationContext ctx, CorElementType elementType, [CanBeNull] ICorDebugClass elementClass, int size) =>
      RunEval(ctx, eval => eval.NewArray(elementType, elementClass, 1, new[] {(uint) size}, null));

    [NotNull]
    public ICorDebugValue NewParametrizedArray([NotNull] CorEvaluationContext ctx, [NotNull] ICorDebugType elementType, int size) =>
      RunEval(ctx, eval => eval.QIStrong<ICorDebugEval2>().NewParameterizedArray(elementType, 1, new[] {(uint) size}, null));

    /// <summary>
    /// The shared path for creation evals. It locks, suspends and waits like RuntimeInvoke, but
    /// skips the method-evaluation check and the handling of cross-thread dependencies.
    /// </summary>
    private ICorDebugValue RunEval(CorEvaluationContext ctx, Func<ICorDebugEval, int> start)
    {
      AssertMTA();
      lock (myEvaluationLock)
      {
        var eval = ctx.Thread.CreateEval();
        var sink = new CorEvalSink(eval);
        lock (mySinks) mySinks.Add(sink);
        myEvaluationDepth++;
        try
        {
          start(eval).AssertSucceeded("ICorDebugEval");
          CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_SUSPEND, ctx.Thread).AssertSucceeded("SetAllThreadsDebugState()");
          CorProcess.ContinueWithTimeStamp(this).AssertSucceeded("CorProcess.Continue()");
          return sink.WaitForResult(ctx.Options.EvaluationTimeout, ctx.CancellationToken);
        }
        finally
        {
          myEvaluationDepth--;
          lock (mySinks) mySinks.Remove(sink);
          if (!HasExited)
            CorProcess.SetAllThreadsDebugState(CorDebugThreadState.THREAD_RUN, null);
        }
      }
    }

    #endregion
  }

  /// <summary>
  /// Waits for the end of one function evaluation; the event processor calls OnComplete or OnException.
  /// </summary>
  public class CorEvalSink
  {
    private readonly ICorDebugEval myEval;
    /// <summary>
    /// Set once, by whichever ends the wait first: completion, exception, process exit or
    /// rejection.
    /// </summary>
    private readonly ManualResetEventSlim myDone = new ManualResetEventSlim(false);
    private ICorDebugValue myResult;
    private Exception myError;

    public CorEvalSink([NotNull] ICorDebugEval eval)
    {
      myEval = eval;
      OnComplete = (sender, e) => Finish(e, null);
      OnException = (sender, e) => Finish(e, new SyntheticEvaluatorExceptionThrownException(ExceptionTypeName(e), "The evaluation threw an exception"));
    }

    public EventHandler<CorEvalEventArgs> OnComplete { get; }
    public EventHandler<CorEvalEventArgs> OnException { get; }

    private static string ExceptionTypeName(CorEvalEventArgs e)
    {
      try
      {
        // Gives the exception class's metadata token as eight hex digits, e.g. 0x02000005 becomes
        // 02000005. Any failure falls back to System.Exception.
        return e.Eval.GetResult(out var exception) < 0 ? "System.Exception" : exception.GetExactType().GetClass().GetToken().ToString("X8");
      }
      catch (Exception)
      {
        return "System.Exception";
      }
    }

    private void Finish(CorEvalEventArgs e, Exception error)
    {
      // Events for other evals are ignored. The eval is compared by reference and by native COM
      // pointer, so a different wrapper of the same COM object still matches.
      if (e.Eval != myEval && e.Eval?.NativePointer != myEval.NativePointer) return;
      // On an exception no result is read, so myResult stays null and the error is thrown instead.
      if (error == null) e.Eval.GetResult(out myResult);
      myError = error;
      myDone.Set();
    }

    public void ProcessExited()
    {
      myError = new EvaluatorException("The process exited during the evaluation");
      myDone.Set();
    }

    public void RejectCrossThreadDependency()
    {
      myEval.Abort();
      myError = new CrossThreadDependencyRejectedException();
      myDone.Set();
    }

    [NotNull]
    public ICorDebugValue WaitForResult(int timeout, CancellationToken token)
    {
      // A timeout of zero or less waits without limit. E.g. 5000 waits five seconds, then aborts
      // the eval and throws EvaluationTimeoutException.
      if (!myDone.Wait(timeout <= 0 ? Timeout.Infinite : timeout, token))
      {
        myEval.Abort();
        throw new EvaluationTimeoutException();
      }
      // The error is checked before the result. A completed eval that gives no value throws
      // EvaluatorException.
      if (myError != null) throw myError;
      return myResult ?? throw new EvaluatorException("The evaluation gave no result");
    }
  }
}
