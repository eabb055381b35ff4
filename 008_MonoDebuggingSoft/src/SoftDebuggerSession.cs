/*
 * Runs one debugging session of a Mono program through its soft-debugger agent. Run starts the
 * runtime with an agent that listens and suspends the program; AttachToProcess only connects.
 * Connect retries until the agent answers, then starts a background thread that reads event sets
 * from the runtime. The thread handles each set under mySyncRoot, and each per-event handler
 * returns whether the debuggee may run on. The loop resumes the debuggee only when every handler
 * agrees. Every stop goes through Stop, which makes the thread active and raises a stop event.
 * Resume, Continue and the step commands let the debuggee run again. OnExited is the single exit
 * path and runs only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Common;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Soft.Breakpoints;
using Mono.Debugging.Soft.CallStacks;
using Mono.Debugging.Soft.MdbSymbols;
using Mono.Debugging.Soft.Metadata;
using Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo;
using Mono.Debugging.Soft.Steppers;
using Mono.Debugging.Soft.Threads;
using Mono.Debugging.Soft.Utils;
using StackFrame = Mono.Debugger.Soft.StackFrame;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// A debugging session of a Mono program through its soft-debugger agent: starts the program under the agent (or
  /// connects to an agent that listens), reads the runtime's events on a thread of its own and turns them into the
  /// session's events, and resumes, steps and stops the program.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggerSession : DebuggerSession<SoftEvaluationContext, TypeMirror, Value>
  {
    /// <summary>How long the session keeps trying to reach an agent that does not listen yet.</summary>
    private const int ConnectTimeoutMs = 20000;

    /// <summary>
    /// Held while one event set is handled, so sets never overlap.
    /// </summary>
    private readonly object mySyncRoot = new object();
    private Process myProcess;
    private Thread myEventThread;
    private ExceptionEventRequest myUnhandledExceptionRequest;
    /// <summary>
    /// Volatile because command threads (Exit, Detach) write it while the event thread reads it in
    /// its loop.
    /// </summary>
    private volatile bool myExited;
    /// <summary>
    /// Maps a thread id to the exception that thread last stopped at. OnException fills it, Resume
    /// clears it, and it is locked on itself because command threads read it.
    /// </summary>
    private readonly Dictionary<long, ObjectMirror> myCurrentExceptions = new Dictionary<long, ObjectMirror>();

    public SoftDebuggerSession([NotNull] ILogger logger, Lifetime lifetime) : base(logger)
    {
      Lifetime = lifetime;
      // The defaults: symbols from either a .mdb file or a PDB, and a symbol reader factory bound
      // to the session's lifetime.
      SymbolsKind = DebugSymbolsKind.MdbOrPdb;
      SymbolReaderFactory = new SoftDebuggerManagedSymbolReaderFactory(lifetime);
      TypeLoadManager = new SoftDebuggerTypeLoadManager {Session = this};
    }

    public Lifetime Lifetime { get; }

    [Injected] public SoftDebuggerAppDomainsManager AppDomainsManager { get; protected internal set; }
    [Injected] public SoftMetadataStorage MetadataStorage { get; protected internal set; }
    [Injected] public SoftThreadsManager ThreadsManager { get; protected internal set; }
    [Injected] public SoftStepper Stepper { get; protected internal set; }
    [Injected] public SoftSmartStepIntoHandler SmartStepIntoHandler { get; protected internal set; }
    [Injected] public SoftSmartStepIntoProvider SmartStepIntoProvider { get; protected internal set; }
    [Injected] public SoftExternalCodeInfoProvider ExternalCodeInfoProvider { get; protected internal set; }
    [Injected] public IFileExistenceCache FileExistenceCache { get; protected internal set; }
    [Injected] public IExpressionRangeProvider ExpressionRangeProvider { get; protected internal set; }

    [NotNull] public SoftDebuggerTypeLoadManager TypeLoadManager { get; }

    public new SoftDebuggerAdaptor Adapter => (SoftDebuggerAdaptor) base.Adapter;
    public new DebuggingHelper<SoftEvaluationContext, TypeMirror, Value> DebuggingHelper => (DebuggingHelper<SoftEvaluationContext, TypeMirror, Value>) base.DebuggingHelper;
    public SoftBreakpointsManager SoftBreakpointsManager => (SoftBreakpointsManager) BreakpointsManager;

    /// <summary>The connection to the runtime; null until the session connected.</summary>
    [CanBeNull] public VirtualMachine VirtualMachine { get; private set; }

    /// <summary>The user's assemblies: stepping stays in them where the options ask for it; null means all are.</summary>
    [CanBeNull] public IList<AssemblyMirror> AssemblyFilters { get; set; }

    public override bool CanPause => true;
    public override bool CanCancelAsyncEvaluations => true;

    public override IThread ActiveThread => ThreadsManager.ActiveThread;
    public override void SetActiveThread(long id) => ThreadsManager.SetActiveThread(id);
    public override IReadOnlyList<IThread> GetThreads() => ThreadsManager.Threads;

    /// <summary>The exception the thread stopped at (a catchpoint or an unhandled exception), until it runs on.</summary>
    [CanBeNull]
    public ObjectMirror GetCurrentException([NotNull] ThreadMirror thread)
    {
      lock (myCurrentExceptions)
        return myCurrentExceptions.TryGetValue(thread.Id, out var exception) ? exception : null;
    }

    /// <summary>
    /// Assemblies are compared by Id. A null filter list makes every assembly a user assembly.
    /// </summary>
    public bool IsUserAssembly([NotNull] AssemblyMirror assembly) =>
      AssemblyFilters == null || AssemblyFilters.Any(x => x.Id == assembly.Id);

    #region Start

    /// <summary>Starts the program under the agent, which listens where the start info says, and connects to it.</summary>
    public override void Run(DebuggerStartInfo startInfo, IDebuggerSessionOptions options)
    {
      if (!(startInfo is SoftDebuggerStartInfo softStartInfo))
        throw new ArgumentException($"The soft debugger starts a program from a {nameof(SoftDebuggerStartInfo)}", nameof(startInfo));
      // Null options keep the current ones.
      Options = options ?? Options;

      var endPoint = softStartInfo.AgentEndPoint;
      // Without a runtime path, the executable of the current process is started as the runtime.
      var runtime = softStartInfo.RuntimePath ?? Process.GetCurrentProcess().MainModule.FileName;
      var agent = $"--debugger-agent=transport=dt_socket,address={endPoint.Address}:{endPoint.Port},server=y,suspend=y";
      // The command is quoted, and the arguments are appended as they are.
      var processStartInfo = new ProcessStartInfo(runtime, $"--debug {agent} \"{startInfo.Command}\" {startInfo.Arguments}")
      {
        UseShellExecute = false,
        RedirectStandardOutput = !startInfo.UseExternalConsole,
        RedirectStandardError = !startInfo.UseExternalConsole,
        WorkingDirectory = startInfo.WorkingDirectory ?? Path.GetDirectoryName(Path.GetFullPath(startInfo.Command ?? "."))
      };
      foreach (var variable in startInfo.EnvironmentVariables)
        processStartInfo.EnvironmentVariables[variable.Key] = variable.Value;

      Logger.Info($"Starting {processStartInfo.FileName} {processStartInfo.Arguments}");
      myProcess = Process.Start(processStartInfo) ?? throw new DebuggerStartupException($"Could not start {runtime}", false);
      // Output is redirected only without an external console. Stdout and stderr are read on
      // separate tasks, so a full pipe on one cannot block the other.
      if (processStartInfo.RedirectStandardOutput)
      {
        ForwardOutput(myProcess.StandardOutput, false);
        ForwardOutput(myProcess.StandardError, true);
      }

      // Connect receives the process so it stops retrying once the program has exited.
      Connect(endPoint, myProcess);
    }

    /// <summary>Connects to the agent of a program that runs already; its agent listens at the endpoint of the process info.</summary>
    public override void AttachToProcess(ProcessInfo proc, IDebuggerSessionOptions options)
    {
      if (!(proc is SoftDebuggerProcessInfo softProcess))
        throw new ArgumentException($"The soft debugger attaches to a {nameof(SoftDebuggerProcessInfo)}", nameof(proc));
      Options = options ?? Options;
      AttachedToProcess = true;
      Connect(softProcess.AgentEndPoint, null);
    }

    public override void DebugDump(IDebuggerSessionOptions options, DebugDumpStartInfo startInfo) =>
      throw new NotSupportedException("The soft debugger does not open dumps");

    private void Connect([NotNull] IPEndPoint endPoint, [CanBeNull] Process process)
    {
      // The agent may not listen yet. A SocketException is retried every 100 ms while less than 20
      // s have passed and the started process, if any, is alive. Once the filter fails, the same
      // exception reaches the general catch and becomes a ConnectionException; for example, when
      // the program exits after 3 s, the next refused connection ends the loop.
      var stopwatch = Stopwatch.StartNew();
      while (true)
      {
        try
        {
          VirtualMachine = VirtualMachineManager.Connect(endPoint);
          break;
        }
        catch (SocketException e) when (stopwatch.ElapsedMilliseconds < ConnectTimeoutMs && (process == null || !process.HasExited))
        {
          Logger.Trace($"The agent at {endPoint} does not answer yet: {e.Message}");
          Thread.Sleep(100);
        }
        catch (Exception e)
        {
          throw new ConnectionException(e);
        }
      }

      Logger.Info($"Connected to the agent at {endPoint}, protocol {VirtualMachine.Version.MajorVersion}.{VirtualMachine.Version.MinorVersion}");
      // The session is marked connected and TargetStarted is raised before the event thread
      // starts, so that event precedes every event the loop raises.
      IsConnected = true;
      RaiseTargetStarted();
      // A background thread, so it does not keep the host process alive.
      myEventThread = new Thread(EventLoop) {IsBackground = true, Name = "Soft debugger events"};
      myEventThread.Start();
    }

    private void ForwardOutput([NotNull] StreamReader reader, bool isStderr)
    {
      Task.Run(() =>
      {
        var buffer = new char[4096];
        int count;
        // Reads chunks of up to 4096 characters and forwards each at once. The loop ends when Read
        // returns 0 at the end of the stream.
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
          OnTargetOutput(isStderr, new string(buffer, 0, count));
      });
    }

    #endregion

    #region Events

    private void EventLoop()
    {
      var vm = VirtualMachine;
      while (!myExited)
      {
        EventSet eventSet;
        try
        {
          // Blocks until the runtime sends the next set. A disconnect is reported as an exit with
          // code 0.
          eventSet = vm.GetNextEventSet();
        }
        catch (VMDisconnectedException)
        {
          OnExited(0);
          return;
        }
        catch (Exception e)
        {
          Logger.Error(e, "Failed to read the debuggee's events");
          OnExited(0);
          return;
        }

        bool resume;
        try
        {
          lock (mySyncRoot)
            resume = HandleEventSet(eventSet);
        }
        catch (VMDisconnectedException)
        {
          OnExited(0);
          return;
        }
        catch (Exception e)
        {
          // A handler failure other than a disconnect is reported, and the set counts as
          // resumable, so the debuggee is not left suspended.
          HandleException(e);
          resume = true;
        }

        // The agent started with suspend=y holds the debuggee after VMStart, though its event set says None.
        if (resume && !myExited && (eventSet.SuspendPolicy != SuspendPolicy.None || eventSet.Events.Any(x => x is VMStartEvent)))
        {
          try
          {
            // A resume that fails because the VM is gone or the call does not apply is only
            // traced, and the loop reads the next set.
            vm.ResumeWithTimeStamp(this);
          }
          catch (Exception e) when (e is VMDisconnectedException || e is InvalidOperationException)
          {
            Logger.Trace($"Resume after events failed: {e.Message}");
          }
        }
      }
    }

    /// <summary>Handles the events of one set; true when the debuggee runs on afterwards, false when it stays stopped.</summary>
    private bool HandleEventSet([NotNull] EventSet eventSet)
    {
      var events = eventSet.Events;
      // A breakpoint and a completed step at one place come together: the breakpoint wins.
      if (events.Any(x => x is BreakpointEvent) && events.Any(x => x is StepEvent))
        events = events.Where(x => !(x is StepEvent)).ToArray();

      // Starts at true and is ANDed per event, so one stopping event keeps the whole set stopped,
      // while every event is still handled. ThreadStart (true) with a stopping breakpoint (false)
      // gives false. An empty set gives true.
      var resume = true;
      foreach (var @event in events)
      {
        Logger.Trace($"Event {@event.EventType}");
        resume &= HandleEvent(@event);
      }
      return resume;
    }

    private bool HandleEvent([NotNull] Event @event)
    {
      switch (@event)
      {
        case VMStartEvent _:
          OnVMStart();
          return true;
        case VMDeathEvent death:
          // The exit code is read only from protocol 2.27 on; older runtimes report 0. Death and
          // disconnect return false, since there is nothing left to resume.
          OnExited(VirtualMachine.Version.AtLeast(2, 27) ? death.ExitCode : 0);
          return false;
        case VMDisconnectEvent _:
          OnExited(0);
          return false;
        case AppDomainCreateEvent domainCreate:
          AppDomainsManager.GetOrCreateAppDomainInfo(domainCreate.Domain);
          return true;
        case AppDomainUnloadEvent domainUnload:
          // The debugging helper forgets the domain first, and then the domain's info is removed
          // and disposed.
          DebuggingHelper?.RemoveAppDomain((ulong) domainUnload.Domain.Id);
          AppDomainsManager.RemoveAppDomainInfo(domainUnload.Domain);
          return true;
        case AssemblyLoadEvent assemblyLoad:
          OnAssemblyLoaded(assemblyLoad.Assembly);
          return true;
        case AssemblyUnloadEvent assemblyUnload:
          OnAssemblyUnloaded(assemblyUnload.Assembly);
          return true;
        case TypeLoadEvent typeLoad:
          OnTypeLoaded(typeLoad.Type);
          return true;
        case ThreadStartEvent threadStart:
          OnTargetEvent(new TargetEventArgs(TargetEventType.ThreadStarted) {Thread = threadStart.Thread.GetDebuggerThread(this)});
          return true;
        case ThreadDeathEvent threadDeath:
          OnTargetEvent(new TargetEventArgs(TargetEventType.ThreadStopped) {Thread = threadDeath.Thread.GetDebuggerThread(this)});
          return true;
        case BreakpointEvent breakpoint:
          return OnBreakpoint(breakpoint);
        case StepEvent step:
          return OnStep(step);
        case ExceptionEvent exception:
          return OnException(exception);
        case UserBreakEvent userBreak:
          Stop(userBreak.Thread, TargetEventType.TargetInterrupted, null);
          return false;
        case UserLogEvent userLog:
          OnTargetDebug(userLog.Level, userLog.Category, userLog.Message);
          return true;
        default:
          return true;
      }
    }

    private void OnVMStart()
    {
      var vm = VirtualMachine;
      // These events are enabled with SuspendPolicy.All, so every set of them suspends the
      // debuggee and counts for the resume check at the end of the loop.
      vm.EnableEvents(new[]
      {
        EventType.AppDomainCreate, EventType.AppDomainUnload, EventType.AssemblyLoad, EventType.AssemblyUnload,
        EventType.ThreadStart, EventType.ThreadDeath, EventType.UserBreak, EventType.UserLog
      }, SuspendPolicy.All);

      if (Options.BreakOnUnhandledExceptions)
      {
        // Null type, caught false, uncaught true: all exceptions, reported only when nothing
        // catches them. The request is kept so OnException can tell it from catchpoints.
        myUnhandledExceptionRequest = vm.CreateExceptionRequest(null, false, true);
        myUnhandledExceptionRequest.Enable();
      }

      // Assemblies loaded before the session connected get no load event.
      foreach (var assembly in vm.RootDomain.GetAssemblies())
        OnAssemblyLoaded(assembly);

      // The source files of the breakpoints set before the start raise type loads from now on.
      var sourceFiles = BreakpointsManager.BreakEvents.OfType<Breakpoint>().Select(x => ShortName.Create(x.FileName.Path).Name).ToArray();
      // Only short file names are passed, matching how GetMethods looks files up by short name.
      TypeLoadManager.UpdateTypeLoadFiltersForSourceFile(sourceFiles);

      // TargetReady is raised only after the early assemblies are registered and the type-load
      // filters are set.
      OnTargetEvent(new TargetEventArgs(TargetEventType.TargetReady));
    }

    private void OnAssemblyLoaded([NotNull] AssemblyMirror assembly)
    {
      // The domain, assembly and manifest module are registered before breakpoints bind, so the
      // binding can find the module info. Only the manifest module is handled.
      var assemblyInfo = AppDomainsManager.GetOrCreateAssemblyInfo(assembly);
      var module = assembly.ManifestModule;
      var moduleInfo = assemblyInfo.GetOrCreateModuleInfo(module);
      Logger.Trace($"Assembly loaded: {assembly.Location}");
      SoftBreakpointsManager.BindBreakEventsForModule(module);
      RaiseModuleLoaded(new ModuleLoadedEventArgs(assembly.GetName(), assembly.Location, assembly.Domain.FriendlyName, moduleInfo.Mvid));
    }

    private void OnAssemblyUnloaded([NotNull] AssemblyMirror assembly)
    {
      var module = assembly.ManifestModule;
      SoftBreakpointsManager.UnbindBreakEventsForModule(module);
      MetadataStorage.ClearMetadataForModule(module);
      // The module info is read before the assembly info is removed, so the unload event still
      // carries its MVID, or Guid.Empty if the module was never registered.
      var moduleInfo = AppDomainsManager.TryGetModuleInfo(module);
      AppDomainsManager.TryGetAppDomainInfo(assembly.Domain)?.RemoveAssemblyInfo(assembly);
      RaiseModuleUnloaded(new ModuleLoadedEventArgs(assembly.GetName(), assembly.Location, assembly.Domain.FriendlyName, moduleInfo?.Mvid ?? Guid.Empty));
    }

    /// <summary>A type of a source file with breakpoints was loaded: the breakpoints bind in its module now.</summary>
    private void OnTypeLoaded([NotNull] TypeMirror type)
    {
      var module = type.Module;
      // A type from an unregistered module registers its whole assembly, which also binds the
      // breakpoints. A known module only binds again.
      if (AppDomainsManager.TryGetModuleInfo(module) == null)
        OnAssemblyLoaded(type.Assembly);
      else
        SoftBreakpointsManager.BindBreakEventsForModule(module);
    }

    private bool OnBreakpoint([NotNull] BreakpointEvent breakpointEvent)
    {
      // A request that the breakpoints manager does not know lets the debuggee run on without an
      // event.
      var breakEvent = SoftBreakpointsManager.TryGetBreakEvent(breakpointEvent.Request);
      if (breakEvent == null)
        return true;
      if (!breakEvent.Enabled)
      {
        // A disabled break event is still told of the hit, and the debuggee runs on.
        breakEvent.RaiseHitWhenDisabled();
        return true;
      }
      if (!ShouldBreak(breakEvent, breakpointEvent.Thread))
        return true;
      Stop(breakpointEvent.Thread, TargetEventType.TargetHitBreakpoint, breakEvent);
      return false;
    }

    private bool OnException([NotNull] ExceptionEvent exceptionEvent)
    {
      // The exception is recorded for the thread even when the debuggee runs on. The next
      // exception on that thread overwrites it.
      lock (myCurrentExceptions)
        myCurrentExceptions[exceptionEvent.Thread.Id] = exceptionEvent.Exception;
      // Compared by reference with the request made in OnVMStart.
      if (myUnhandledExceptionRequest != null && exceptionEvent.Request == myUnhandledExceptionRequest)
      {
        Stop(exceptionEvent.Thread, TargetEventType.UnhandledException, null);
        return false;
      }

      var breakEvent = SoftBreakpointsManager.TryGetBreakEvent(exceptionEvent.Request);
      if (breakEvent == null || !breakEvent.Enabled || !ShouldBreak(breakEvent, exceptionEvent.Thread))
        return true;
      Stop(exceptionEvent.Thread, TargetEventType.ExceptionThrown, breakEvent);
      return false;
    }

    /// <summary>
    /// Whether a hit break event stops the debuggee: its thread filter, hit count and condition; a trace is printed
    /// and a custom action run on the way.
    /// </summary>
    private bool ShouldBreak([NotNull] BreakEvent breakEvent, [NotNull] ThreadMirror thread)
    {
      var debuggerThread = thread.GetDebuggerThread(this);
      // A ThreadIdToStop of 0 or less means any thread may stop.
      if (breakEvent.ThreadIdToStop > 0 && breakEvent.ThreadIdToStop != debuggerThread.Id)
        return false;

      var info = SoftBreakpointsManager.GetBreakEventInfo(breakEvent);
      if (info != null)
      {
        // The count rises before the condition is checked, so hits that the condition rejects are
        // counted too. While a hit-count mode is set and its count is not reached, the debuggee
        // runs on.
        info.IncrementHitCount();
        if (breakEvent.HitCountMode != HitCountMode.None && !info.HitCountReached)
          return false;
      }

      var condition = breakEvent.ConditionExpression?.Expression;
      if (!string.IsNullOrEmpty(condition))
      {
        // The condition is evaluated in the thread's top frame. No frame, no value or an error
        // gives null text.
        var value = debuggerThread.CallStack.TopFrame?.GetExpressionValue(condition, EvaluationOptions);
        var text = value == null || value.IsError ? null : value.Value;
        if (breakEvent.BreakIfConditionChanges)
        {
          // Break-on-change only records the first value, because LastConditionValue is still
          // null. Later hits stop when the text differs: the values "1", "1", "2" stop only at the
          // third hit.
          var changed = breakEvent.LastConditionValue != null && breakEvent.LastConditionValue != text;
          breakEvent.LastConditionValue = text;
          if (!changed)
            return false;
        }
        else if (!string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
        {
          // Otherwise the text must equal "true", ignoring case. Any other text, including null
          // from an error, runs on.
          return false;
        }
      }

      if ((breakEvent.HitAction & HitAction.PrintExpression) != 0 && breakEvent.TraceExpression != null)
      {
        var trace = debuggerThread.CallStack.TopFrame?.GetExpressionValue(breakEvent.TraceExpression.Expression, EvaluationOptions);
        info?.UpdateLastTraceValue(trace?.DisplayValue);
      }
      // The custom action runs only when its flag is set and info exists. A true result lets the
      // debuggee run on instead of stopping.
      if ((breakEvent.HitAction & HitAction.CustomAction) != 0 && info != null && info.RunCustomBreakpointAction(breakEvent.CustomActionId))
        return false;

      // Past every filter, VerifyBreakActionOnHit decides, and a true result from it means run on.
      return !breakEvent.VerifyBreakActionOnHit();
    }

    private bool OnStep([NotNull] StepEvent stepEvent)
    {
      // The stepper's registered request is preferred; otherwise the event's own request is used.
      // Unregistering it means a later stop does not disable it again.
      var request = Stepper.UnregisterStepRequest() ?? (StepEventRequest) stepEvent.Request;
      var thread = stepEvent.Thread;
      var debuggerThread = thread.GetDebuggerThread(this);
      var callStack = debuggerThread.CallStack;
      var state = new SoftAfterStepState(thread, request, callStack, (IStackFrame<StackFrame>) callStack.TopFrame, this);
      // Disabled before the stepper looks at it, so the completed step cannot fire again.
      // HandleStepComplete may arm a new step itself.
      DisableRequest(request);

      // The event loop never resumes after a step. When the stepper carries on it has to resume
      // the debuggee itself; otherwise the step is reported as finished.
      if (Stepper.HandleStepComplete(thread, state))
        return false;

      Stop(thread, TargetEventType.StepFinished, null);
      return false;
    }

    /// <summary>The debuggee stays stopped: the thread becomes the active one and the session reports the stop.</summary>
    private void Stop([NotNull] ThreadMirror thread, TargetEventType type, [CanBeNull] BreakEvent breakEvent)
    {
      // A stop for any other reason cancels the pending step, so it cannot complete later at an
      // unexpected place.
      if (type != TargetEventType.StepFinished)
      {
        DisableRequest(Stepper.UnregisterStepRequest());
        Stepper.OnDebuggerBreak();
      }
      // IsRunning is cleared before the stop event is raised, so listeners see a stopped session.
      IsRunning = false;
      ThreadsManager.SetActiveThread(thread);
      var debuggerThread = ThreadsManager.ActiveThread;
      OnTargetEvent(new TargetEventArgs(type)
      {
        Thread = debuggerThread,
        BreakEvent = breakEvent,
        Backtrace = new Backtrace(debuggerThread.CallStack),
        IsStopEvent = true
      });
    }

    private void OnExited(int exitCode)
    {
      // Only the first call reports the exit. The event thread and command threads can both get
      // here.
      if (myExited)
        return;
      myExited = true;
      IsRunning = false;
      Logger.Info($"The debuggee exited with code {exitCode}");
      OnTargetEvent(new TargetEventArgs(TargetEventType.TargetExited) {ExitCode = exitCode});
      // Clearing the domains disposes every module info and ends its lifetime.
      ThreadsManager?.Clear();
      AppDomainsManager?.Clear();
    }

    private void DisableRequest([CanBeNull] EventRequest request)
    {
      if (request == null)
        return;
      try
      {
        // Disabling a request that the runtime no longer has, or that can no longer be disabled,
        // is only traced.
        request.Disable();
      }
      catch (Exception e) when (e is CommandException || e is VMDisconnectedException || e is InvalidOperationException)
      {
        Logger.Trace($"Request already gone: {e.Message}");
      }
    }

    #endregion

    #region Execution control

    /// <summary>Lets the whole debuggee run; values read so far become stale.</summary>
    public void Resume()
    {
      var vm = VirtualMachine;
      // Does nothing before the session connects or after the debuggee exits.
      if (vm == null || myExited)
        return;
      // The recorded exceptions are forgotten because the threads move on.
      lock (myCurrentExceptions)
        myCurrentExceptions.Clear();
      IsRunning = true;
      vm.ResumeWithTimeStamp(this);
    }

    public override void Continue()
    {
      // Stepping is cancelled first, so the resumed debuggee cannot stop at a stale step.
      Stepper.DeactivateAll();
      DisableRequest(Stepper.UnregisterStepRequest());
      Resume();
    }

    public override void Stop()
    {
      var vm = VirtualMachine ?? throw new InvalidOperationException("The debuggee is not connected");
      // Suspends the VM and marks the values read so far as stale. The stop is reported on the
      // first thread the VM lists; with no threads, the debuggee stays suspended without an event.
      vm.Suspend();
      IncrementDebuggeeTimestamp();
      var thread = vm.GetThreads().FirstOrDefault();
      if (thread != null)
        Stop(thread, TargetEventType.TargetInterrupted, null);
    }

    public override void Exit()
    {
      try
      {
        VirtualMachine?.Exit(0);
      }
      catch (Exception e) when (e is VMDisconnectedException || e is IOException || e is SocketException || e is ObjectDisposedException)
      {
        Logger.Trace($"Exit: {e.Message}");
      }
      // After asking the VM to exit, waits up to 5 s for a started process and then kills it. The
      // exit code is the process's only if it has exited; an attached session always reports 0.
      if (myProcess != null && !myProcess.WaitForExit(5000))
        myProcess.Kill();
      OnExited(myProcess != null && myProcess.HasExited ? myProcess.ExitCode : 0);
    }

    public override void Detach()
    {
      VirtualMachine?.Detach();
      OnExited(0);
    }

    public override ProcessInfo GetProcessInfo() =>
      myProcess == null ? null : new ProcessInfo(myProcess.Id, myProcess.ProcessName);

    /// <summary>Steps the active thread; the step is armed in the runtime and the debuggee runs until it completes.</summary>
    public void Step(StepDepth depth, StepSize size)
    {
      // The active thread is cast to the backend thread type to reach its ThreadMirror. Without an
      // active thread the step throws.
      var thread = ((Mono.Debugging.Backend.Threads.IThread<ThreadMirror>) ActiveThread)?.Thread ?? throw new InvalidOperationException("There is no active thread");
      var context = new SoftStepContext(thread, size, this);
      // Every depth other than Into and Over steps out.
      switch (depth)
      {
        case StepDepth.Into:
          Stepper.StepInto(context);
          break;
        case StepDepth.Over:
          Stepper.StepOver(context);
          break;
        default:
          Stepper.StepOut(context);
          break;
      }
    }

    public override void NextLine() => Step(StepDepth.Over, StepSize.Line);
    public override void StepLine() => Step(StepDepth.Into, StepSize.Line);
    /// <summary>
    /// StepSize.Min steps a single instruction instead of a source line.
    /// </summary>
    public override void NextInstruction() => Step(StepDepth.Over, StepSize.Min);
    public override void StepInstruction() => Step(StepDepth.Into, StepSize.Min);
    public override void StepOut() => Step(StepDepth.Out, StepSize.Line);

    public override void SmartStepLine(SmartStepIntoInfo info)
    {
      var thread = ((Mono.Debugging.Backend.Threads.IThread<ThreadMirror>) ActiveThread)?.Thread ?? throw new InvalidOperationException("There is no active thread");
      SmartStepIntoHandler.SmartStepInto(new SoftStepContext(thread, StepSize.Line, this), info);
    }

    public override SmartStepIntoInfo GetSmartStepIntoInfo()
    {
      var thread = ActiveThread;
      return thread == null ? null : SmartStepIntoProvider.GetSmartStepIntoInfo(thread.Id);
    }

    /// <summary>Moves the active thread to the first IL offset of the line in its current method.</summary>
    public override void SetNextStatement(IUserDebugPath fileName, int line, int column, bool raiseNotification = true)
    {
      var frame = GetActiveTopFrame();
      // Takes the first listed location in the current method with the given line and file. A line
      // outside this method cannot be set, and the method throws NotSupportedException.
      var location = frame.Method.Locations.FirstOrDefault(x => x.LineNumber == line && fileName.Match(new SymbolUrl(x.SourceFile)))
                     ?? throw new NotSupportedException($"Line {line} is not in the current method");
      SetNextStatement(location.ILOffset, raiseNotification);
    }

    public override int SetNextStatement(int ilOffset, bool raiseNotification = true)
    {
      var frame = GetActiveTopFrame();
      // The IL offset must have a location. The method returns the offset of the location it
      // found.
      var location = frame.Method.LocationAtILOffset(ilOffset) ?? throw new NotSupportedException($"No location at IL offset {ilOffset}");
      frame.Thread.SetIP(location);
      // Moving the instruction pointer changes the frames, so the values read so far become stale.
      IncrementDebuggeeTimestamp();
      if (raiseNotification)
        Stop(frame.Thread, TargetEventType.TargetStopped, null);
      return location.ILOffset;
    }

    /// <summary>
    /// Runtimes before protocol 2.29 cannot move the instruction pointer.
    /// </summary>
    public override bool CanSetNextStatement => VirtualMachine?.Version.AtLeast(2, 29) == true;

    private StackFrame GetActiveTopFrame() =>
      ((Mono.Debugging.Backend.Threads.IThread<ThreadMirror>) ActiveThread)?.Thread.GetFrames().FirstOrDefault() ?? throw new InvalidOperationException("There is no active frame");

    #endregion

    #region Symbols and locations

    /// <summary>
    /// The sequence point of the frame from symbols the host gives (decompiled or downloaded sources), for modules
    /// without symbols of their own; null where the options or the host give none.
    /// </summary>
    [CanBeNull]
    public IManagedSequencePoint GetExternalManagedSequencePoint([NotNull] StackFrame frame, bool forFrameProperties, bool canGetDebugInfoFromHost)
    {
      // Host-provided symbols are used only when external source debugging is on, the host gives a
      // provider, and the frame has a method.
      if (!Options.EnableExternalSourceDebug || DebugDataProvider == null || frame.Method == null)
        return null;
      var module = frame.Method.DeclaringType.Module;
      var moduleInfo = AppDomainsManager.GetOrCreateModuleInfo(module);
      // A module that has symbols of its own never uses the host's symbols.
      if (moduleInfo.Reader != null)
        return null;
      var path = FileSystemPath.TryParse(module.Assembly.Location);
      var reader = DebugDataProvider.GetSymbolReader(path, moduleInfo.Mvid, canGetDebugInfoFromHost);
      // The method token and the IL offset are passed as uint. A reader that is missing, or a
      // method that is unknown, gives null.
      return reader?.GetMethod((uint) frame.Method.MetadataToken)?.GetCurrentSequencePoint((uint) frame.ILOffset);
    }

    /// <summary>Whether the source of the stack's top frame is on disk.</summary>
    public bool CheckCurrentLocationExists([NotNull] ICallStack callStack)
    {
      var url = callStack.TopFrame?.Properties?.SourceLocation?.SymbolUrl;
      // Any missing link, such as no top frame or no source location, gives false.
      return url != null && url.Exists();
    }

    #endregion

    #region Not supported by the soft debugger

    public override void FetchHeapClassInfos(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError, CancellationToken token) =>
      onError(new NotSupportedException("The soft debugger does not read the heap"));

    public override Task<IReadOnlyCollection<ActiveStatement>> GetActiveStatements(CancellationToken token) =>
      Task.FromResult<IReadOnlyCollection<ActiveStatement>>(new ActiveStatement[0]);

    public override Task<MetadataAndPdbHolderHolder> GetMetadataAndPdb(Guid mvid)
    {
      // A linear search over all modules, which may compute the lazy MVID of each one. The first
      // match wins, and no match gives a null result.
      var module = AppDomainsManager.GetAllModuleInfos().FirstOrDefault(x => x.Mvid == mvid);
      if (module == null)
        return Task.FromResult<MetadataAndPdbHolderHolder>(null);
      var assembly = module.Module.Assembly;
      // The PDB blob is fetched only from protocol 2.47 on. Older runtimes return the metadata
      // alone.
      var pdb = VirtualMachine.Version.AtLeast(2, 47) ? assembly.GetPdbBlob() : null;
      return Task.FromResult(new MetadataAndPdbHolderHolder(mvid, assembly.GetMetadataBlob(), pdb));
    }

    public override List<ObjectValue> GetClassInstances(string className, long from, long count) =>
      throw new NotSupportedException("The soft debugger does not list the instances of a class");

    public override bool ApplyDelta(EnCDelta delta, out string message)
    {
      message = "Edit and Continue is not supported by the soft debugger";
      return false;
    }

    public override bool EnabledEncPauseMode(Lifetime lifetime) => false;

    #endregion
  }
}
