/*
 * The engine-independent base of a debugger session. It holds injected components and options,
 * routes output and notifications to delegates and events, and keeps a counter that grows every
 * time the debuggee changes. OnTargetEvent is the single entry point for debuggee events: it bumps
 * the counter, updates the running, connected and exited flags, then raises the general event and
 * the event for that kind. Custom notifications can be muted by nested disable calls counted in an
 * integer. Starting, attaching, stepping, threads and heap queries are left abstract for each
 * engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// The part of a debugger session that does not depend on the debugger engine: events and handlers, output,
  /// notifications, options, the debuggee's time stamp and the session's components. The engine's operations (start,
  /// step, continue, threads, heap) are the back end's.
  /// </summary>
  public abstract class DebuggerSession<TContext, TType, TValue> : IDebuggerSessionInternal<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>
    /// Changed only through Interlocked.Increment, which wraps from int.MaxValue to int.MinValue
    /// instead of throwing. Compare stamps for equality, not order.
    /// </summary>
    private int myDebuggeeTimestamp;
    /// <summary>
    /// A count, not a flag: each disable adds one and each enable takes one away. Two disables then
    /// one enable leave 1, so notifications are still muted. An enable with no prior disable drives
    /// the count to -1, which the send check treats like zero.
    /// </summary>
    private int myCustomNotificationsDisabled;
    /// <summary>
    /// Filled on the first read of PathResolutionManager. The resolvers present at that moment are
    /// the ones the cached manager uses; if none are set yet, it is built from an empty list.
    /// </summary>
    private IPathResolutionManager myPathResolutionManager;

    protected DebuggerSession([NotNull] ILogger logger)
    {
      Logger = logger;
    }

    public ILogger Logger { get; }

    /// <summary>
    /// These are marked for injection. In this class only BreakpointsManager and PathResolvers are
    /// null-checked before use.
    /// </summary>
    [Injected] public IObjectValueAdaptor<TContext, TType, TValue> Adapter { get; protected internal set; }
    [Injected] public IDebuggingHelper<TContext, TType, TValue> DebuggingHelper { get; protected internal set; }
    [Injected] public IBreakpointsManager BreakpointsManager { get; protected internal set; }
    [Injected] public IDebugDataProvider DebugDataProvider { get; protected internal set; }
    [Injected] public PrioritizedMembersManager PrioritizedMembersManager { get; protected internal set; }
    [Injected] public IObjectIdManager ObjectIdManager { get; protected internal set; }
    [Injected] public IEnumerable<ISymbolToUserPathResolver> PathResolvers { get; protected internal set; }

    /// <summary>Made on first use from the session's path resolvers.</summary>
    public IPathResolutionManager PathResolutionManager =>
      myPathResolutionManager ?? (myPathResolutionManager = new PathResolutionManager(PathResolvers ?? Enumerable.Empty<ISymbolToUserPathResolver>()));

    public IManagedSymbolReaderFactory SymbolReaderFactory { get; protected set; }
    /// <summary>
    /// Created with the session and never replaced, since the property has no setter.
    /// </summary>
    public IFilePathTranslator FilePathTranslator { get; } = new FilePathTranslator();
    public IOperationsController OperationsController { get; } = new OperationsController();
    public SourceHashChecker HashChecker { get; protected set; }
    public DebugSymbolsKind SymbolsKind { get; set; } = DebugSymbolsKind.Pdb;
    public virtual string SystemLinqFileName => "System.Core.dll";

    /// <summary>
    /// Only a subclass can replace the options. EvaluationOptions reads through the current Options
    /// on every access, so it follows a replacement.
    /// </summary>
    public IDebuggerSessionOptions Options { get; protected set; } = new DebuggerSessionOptions();
    public IEvaluationOptions EvaluationOptions => Options.EvaluationOptions;

    /// <summary>
    /// Gets the first chance at exceptions passed to HandleException. Returning true keeps them out
    /// of the log.
    /// </summary>
    public ExceptionHandler ExceptionHandler { get; set; }
    public BreakpointTraceHandler BreakpointTraceHandler { get; set; }
    public BreakEventHitHandler CustomBreakEventHitHandler { get; set; }
    public OutputWriterDelegate OutputWriter { get; set; }
    public OutputWriterDelegate LogWriter { get; set; }
    public DebugWriterDelegate DebugWriter { get; set; }

    public event EventHandler<TargetEventArgs> TargetEvent;
    public event EventHandler TargetStarted;
    public event EventHandler<TargetEventArgs> TargetReady;
    public event EventHandler<TargetEventArgs> TargetStopped;
    public event EventHandler<TargetEventArgs> TargetInterrupted;
    public event EventHandler<TargetEventArgs> TargetHitBreakpoint;
    public event EventHandler<TargetEventArgs> TargetSignaled;
    public event EventHandler<TargetEventArgs> TargetExited;
    public event EventHandler<TargetEventArgs> TargetExceptionThrown;
    public event EventHandler<TargetEventArgs> TargetUnhandledException;
    public event EventHandler<TargetEventArgs> TargetThreadStarted;
    public event EventHandler<TargetEventArgs> TargetThreadStopped;
    public event EventHandler<BusyStateEventArgs> BusyStateChanged;
    public event EventHandler<NotificationEventArgs> TargetNotificationSent;
    public event EventHandler<ModuleLoadedEventArgs> ModuleLoaded;
    public event EventHandler<ModuleLoadedEventArgs> ModuleUnloaded;

    /// <summary>Raised when a disabled break event is reached.</summary>
    public event Action<BreakEvent> DisabledBreakpointHit;

    public int DebuggeeTimestamp => myDebuggeeTimestamp;

    /// <summary>Marks every value read so far as stale; called whenever the debuggee runs or code runs in it.</summary>
    public void UpdateDebuggeeTimestamp() => Interlocked.Increment(ref myDebuggeeTimestamp);

    /// <summary>
    /// Has the same effect as UpdateDebuggeeTimestamp.
    /// </summary>
    public void IncrementDebuggeeTimestamp() => UpdateDebuggeeTimestamp();

    public bool IsConnected { get; protected set; }
    public bool IsRunning { get; protected set; }
    public bool HasExited { get; protected set; }
    public bool AttachedToProcess { get; protected set; }
    /// <summary>
    /// The base reports none of these abilities, and an engine overrides the ones it has.
    /// </summary>
    public virtual bool IsEvaluating => false;
    public virtual bool CanCancelAsyncEvaluations => false;
    public virtual bool CanSetNextStatement => false;
    public virtual bool CanPause => false;
    public virtual bool CanFetchHeapInfo => false;

    public void HandleException(Exception exception)
    {
      // A null handler yields null, which is not true, so the exception is logged. A handler that
      // returns false also lets it be logged.
      if (ExceptionHandler?.Invoke(exception) == true) return;
      Logger.Error(exception);
    }

    /// <summary>
    /// Each of these writers is optional. With no delegate set, the text is dropped without error.
    /// </summary>
    public void OnDebuggerOutput(bool isStderr, string text) => LogWriter?.Invoke(isStderr, text);

    public void OnTargetOutput(bool isStderr, string text) => OutputWriter?.Invoke(isStderr, text);

    public void OnTargetDebug(int level, string category, string message) => DebugWriter?.Invoke(level, category, message);

    public void SetEnableCustomNotification(bool enabled)
    {
      if (enabled) Interlocked.Decrement(ref myCustomNotificationsDisabled);
      else Interlocked.Increment(ref myCustomNotificationsDisabled);
    }

    /// <summary>Sent unless custom notifications are switched off (while the debugger runs its own helper code).</summary>
    public void RaiseTargetNotificationSent(string message, NotificationType type, NotificationSubject subject)
    {
      // Any positive count mutes the notification; zero or below lets it through.
      if (myCustomNotificationsDisabled > 0) return;
      TargetNotificationSent?.Invoke(this, new NotificationEventArgs(message, type, subject));
    }

    public void RaiseDisabledBreakpointHitEvent(BreakEvent breakEvent) => DisabledBreakpointHit?.Invoke(breakEvent);

    public void RaiseModuleLoaded([NotNull] ModuleLoadedEventArgs args) => ModuleLoaded?.Invoke(this, args);

    public void RaiseModuleUnloaded([NotNull] ModuleLoadedEventArgs args) => ModuleUnloaded?.Invoke(this, args);

    protected void RaiseTargetStarted() => TargetStarted?.Invoke(this, EventArgs.Empty);

    /// <summary>Records the debuggee's new state and raises TargetEvent and the event of the kind.</summary>
    public virtual void OnTargetEvent(TargetEventArgs args)
    {
      // The stamp is bumped before any handler runs, so handlers already see the new stamp, and
      // values read before this event count as stale.
      UpdateDebuggeeTimestamp();
      // This method only ever clears IsRunning and never sets it true.
      if (args.IsStopEvent) IsRunning = false;
      // An exit always marks the session exited, disconnected and stopped, whether or not
      // IsStopEvent was set.
      if (args.Type == TargetEventType.TargetExited)
      {
        HasExited = true;
        IsConnected = false;
        IsRunning = false;
      }

      // The general event is raised before the kind-specific one, so a subscriber to both sees
      // them in that order.
      TargetEvent?.Invoke(this, args);
      switch (args.Type)
      {
        case TargetEventType.TargetReady: TargetReady?.Invoke(this, args); break;
        // A finished step is reported through TargetStopped, just as a plain stop is.
        case TargetEventType.TargetStopped: case TargetEventType.StepFinished: TargetStopped?.Invoke(this, args); break;
        case TargetEventType.TargetInterrupted: TargetInterrupted?.Invoke(this, args); break;
        case TargetEventType.TargetHitBreakpoint: TargetHitBreakpoint?.Invoke(this, args); break;
        case TargetEventType.TargetSignaled: TargetSignaled?.Invoke(this, args); break;
        case TargetEventType.TargetExited: TargetExited?.Invoke(this, args); break;
        case TargetEventType.ExceptionThrown: TargetExceptionThrown?.Invoke(this, args); break;
        case TargetEventType.UnhandledException: TargetUnhandledException?.Invoke(this, args); break;
        case TargetEventType.ThreadStarted: TargetThreadStarted?.Invoke(this, args); break;
        case TargetEventType.ThreadStopped: TargetThreadStopped?.Invoke(this, args); break;
      }
    }

    /// <summary>
    /// Does nothing when no breakpoints manager has been injected.
    /// </summary>
    public void DeactivateBreakEvents() => BreakpointsManager?.DeactivateBreakEvents();

    public void CancelAsyncEvaluations() => OperationsController.CancelAll();

    /// <summary>
    /// The engine's operations, each implemented by the concrete session for its debugger engine.
    /// </summary>
    public abstract IThread ActiveThread { get; }
    public abstract void SetActiveThread(long id);
    public abstract IReadOnlyList<IThread> GetThreads();
    public abstract void Run(DebuggerStartInfo startInfo, IDebuggerSessionOptions options);
    public abstract void AttachToProcess(ProcessInfo proc, IDebuggerSessionOptions options);
    public abstract void DebugDump(IDebuggerSessionOptions options, DebugDumpStartInfo startInfo);
    public abstract void Detach();
    public abstract void NextLine();
    public abstract void StepLine();
    public abstract void SmartStepLine(SmartStepIntoInfo info);
    public abstract void NextInstruction();
    public abstract void StepInstruction();
    public abstract void StepOut();
    public abstract void SetNextStatement(IUserDebugPath fileName, int line, int column, bool raiseNotification = true);
    public abstract int SetNextStatement(int ilOffset, bool raiseNotification = true);
    public abstract void FetchHeapClassInfos(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError, CancellationToken token);
    public abstract Task<IReadOnlyCollection<ActiveStatement>> GetActiveStatements(CancellationToken token);
    public abstract Task<MetadataAndPdbHolderHolder> GetMetadataAndPdb(Guid mvid);
    public abstract List<ObjectValue> GetClassInstances(string className, long from, long count);
    public abstract void Continue();
    public abstract void Stop();
    public abstract void Exit();
    public abstract ProcessInfo GetProcessInfo();
    public abstract SmartStepIntoInfo GetSmartStepIntoInfo();
    public abstract bool ApplyDelta(EnCDelta delta, out string message);
    public abstract bool EnabledEncPauseMode(Lifetime lifetime);
  }
}
