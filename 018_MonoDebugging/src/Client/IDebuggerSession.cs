/*
 * Client-facing contract for one debugging session. It launches or attaches to a target and drives
 * execution through stepping, continue, stop and set-next-statement. It reports what happens
 * through target, thread, module, busy-state and notification events. It also exposes the
 * session's managers for breakpoints, path resolution, symbols, object ids and source hashes, plus
 * hooks for output, logging, exceptions and custom break actions. Edit and Continue works through
 * active statements, metadata lookup by module id, and ApplyDelta.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Client
{
  public interface IDebuggerSession
  {
    /// <summary>
    /// Most events carry TargetEventArgs. TargetStarted has no arguments, and the busy-state and
    /// notification events have their own argument types.
    /// </summary>
    event EventHandler<TargetEventArgs> TargetEvent;
    event EventHandler TargetStarted;
    event EventHandler<TargetEventArgs> TargetReady;
    event EventHandler<TargetEventArgs> TargetStopped;
    event EventHandler<TargetEventArgs> TargetInterrupted;
    event EventHandler<TargetEventArgs> TargetHitBreakpoint;
    event EventHandler<TargetEventArgs> TargetSignaled;
    event EventHandler<TargetEventArgs> TargetExited;
    event EventHandler<TargetEventArgs> TargetExceptionThrown;
    event EventHandler<TargetEventArgs> TargetUnhandledException;
    event EventHandler<TargetEventArgs> TargetThreadStarted;
    event EventHandler<TargetEventArgs> TargetThreadStopped;
    event EventHandler<BusyStateEventArgs> BusyStateChanged;
    event EventHandler<NotificationEventArgs> TargetNotificationSent;

    ExceptionHandler ExceptionHandler { get; set; }
    BreakpointTraceHandler BreakpointTraceHandler { get; set; }
    BreakEventHitHandler CustomBreakEventHitHandler { get; set; }
    bool AttachedToProcess { get; }
    IThread ActiveThread {get;}
    void SetActiveThread(long id);
    IDebuggerSessionOptions Options { get; }
    IEvaluationOptions EvaluationOptions { get; }
    bool IsConnected { get; }
    bool IsRunning { get; }
    bool HasExited { get; }
    OutputWriterDelegate OutputWriter { get; set; }
    OutputWriterDelegate LogWriter { get; set; }
    DebugWriterDelegate DebugWriter { get; set; }

    /// <summary>
    /// Capability flags, each naming an operation below that a backend may not support.
    /// </summary>
    bool CanCancelAsyncEvaluations { get; }
    bool CanSetNextStatement { get; }
    bool CanPause { get; }
    bool CanFetchHeapInfo { get; }

    IOperationsController OperationsController { get;  }

    /// <summary>
    /// Launching and attaching are two ways to start the session, and each takes session options.
    /// </summary>
    void Run(DebuggerStartInfo startInfo, IDebuggerSessionOptions options);
    void AttachToProcess(ProcessInfo proc, IDebuggerSessionOptions options);
    void Detach();
    void NextLine();
    void StepLine();
    void SmartStepLine(SmartStepIntoInfo info);
    void NextInstruction();
    void StepInstruction();
    void StepOut();
    /// <summary>
    /// There are two forms: by source position, or by IL offset, which returns an int. In both,
    /// raiseNotification defaults to true.
    /// </summary>
    void SetNextStatement(IUserDebugPath fileName, int line, int column, bool raiseNotification = true);
    int SetNextStatement(int ilOffset, bool raiseNotification = true);
    /// <summary>
    /// The result comes through the onFetched or onError callback instead of a return value, and
    /// the token allows cancellation.
    /// </summary>
    void FetchHeapClassInfos(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError, CancellationToken token);

    Task<IReadOnlyCollection<ActiveStatement>> GetActiveStatements(CancellationToken token);
    Task<MetadataAndPdbHolderHolder> GetMetadataAndPdb(Guid mvid);
    
    /// <summary>
    /// from and count page through the instances of the named class.
    /// </summary>
    List<ObjectValue> GetClassInstances(string className, long from, long count);
    void Continue();
    void Stop();
    void Exit();
    ProcessInfo GetProcessInfo();
    void CancelAsyncEvaluations();
    SmartStepIntoInfo GetSmartStepIntoInfo();
    void DeactivateBreakEvents();

    event EventHandler<ModuleLoadedEventArgs> ModuleLoaded;
    event EventHandler<ModuleLoadedEventArgs> ModuleUnloaded;

    /// <summary>
    /// Returns the threads as a method call; ActiveThread and SetActiveThread above work by thread
    /// id.
    /// </summary>
    IReadOnlyList<IThread> GetThreads();
    IBreakpointsManager BreakpointsManager { get; }
    IPathResolutionManager PathResolutionManager { get; }
    IManagedSymbolReaderFactory SymbolReaderFactory { get; }
    PrioritizedMembersManager PrioritizedMembersManager { get; }
    IDebugDataProvider DebugDataProvider { get;  }
    DebugSymbolsKind SymbolsKind { get; set; }
    void SetEnableCustomNotification(bool enabled);
    void DebugDump(IDebuggerSessionOptions options, DebugDumpStartInfo startInfo);
    /// <summary>
    /// By the annotation, a true result means message is null and a false result means message is
    /// not null.
    /// </summary>
    [ContractAnnotation("=> true, message: null; => false, message: notnull;")]
    bool ApplyDelta(EnCDelta delta, out string message);
    IObjectIdManager ObjectIdManager { get; }
    SourceHashChecker HashChecker { get; }
    bool EnabledEncPauseMode(JetBrains.Lifetimes.Lifetime lifetime);
  }
}
