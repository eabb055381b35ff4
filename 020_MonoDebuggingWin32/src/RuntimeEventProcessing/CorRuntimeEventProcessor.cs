/*
 * Turns managed debugging callbacks from the CLR debugging API into updates of the debugger
 * session's state and into target events. OnEvent picks a handler by callback type. Each handler
 * updates the app-domain manager, metadata storage, breakpoint manager or stepper, and sets
 * args.Continue to say whether the target may resume. OnEvent then resumes the process only in
 * Debug mode and only when Continue is true. Breakpoint, step and break callbacks set Continue to
 * false and queue their work to the session's helper thread, which either resumes all threads or
 * raises a stop event with process, thread and backtrace. While an evaluation holds the session
 * lock, those stop callbacks just continue.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Reader.API;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Interop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Client.Events;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Win32.Breakpoints;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.Steppers;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Mono.Debugging.Client.StepHelpers;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.RuntimeEventProcessing
{
  /// <summary>
  /// Created per debugger session as a component of the Cor debugger type; every collaborator comes
  /// in through the constructor and is exposed read-only to handlers and eval sinks, which receive
  /// this instance as sender.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  [UsedImplicitly]
  public class CorRuntimeEventProcessor
  {
    /// <summary>
    /// Used only when an in-memory module loads, to find the project directory holding its symbols.
    /// </summary>
    private readonly IOutputAssembliesProvider myOutputAssembliesProvider;

    /// <summary>
    /// Only stores the injected services; the handler sequences are kept as given and enumerated
    /// anew on every breakpoint hit.
    /// </summary>
    public CorRuntimeEventProcessor([NotNull] ILogger logger,
      [NotNull] CorDebuggerSession session,
      [NotNull] CorAppDomainsInfo.CorAppDomainsManager appDomainsManager,
      [NotNull] HeuristicPathResolver heuristicPathResolver,
      [NotNull] RazorFilePathResolverManager razorPathResolverManager,
      [NotNull] ModuleMetadataStorage metadataStorage,
      [NotNull] CorBreakpointsManager breakpointsManager,
      [NotNull] CorStepper stepper,
      [NotNull] IEnumerable<IEarlyBreakpointHandler> earlyBreakpointHandlers,
      [NotNull] IEnumerable<IBreakpointHandler> breakpointHandlers,
      [NotNull] IOutputAssembliesProvider outputAssembliesProvider)
    {
      myOutputAssembliesProvider = outputAssembliesProvider;
      Session = session;
      AppDomainsManager = appDomainsManager;
      HeuristicPathResolver = heuristicPathResolver;
      RazorPathResolverManager = razorPathResolverManager;
      MetadataStorage = metadataStorage;
      BreakpointsManager = breakpointsManager;
      Stepper = stepper;
      EarlyBreakpointHandlers = earlyBreakpointHandlers;
      BreakpointHandlers = breakpointHandlers;
      Logger = logger;
    }

    [NotNull]
    public ILogger Logger { get; }

    [NotNull]
    public CorDebuggerSession Session { get; }

    [NotNull]
    public CorAppDomainsInfo.CorAppDomainsManager AppDomainsManager { get; }

    [NotNull]
    public HeuristicPathResolver HeuristicPathResolver { get; }

    [NotNull]
    public RazorFilePathResolverManager RazorPathResolverManager { get; }

    [NotNull]
    public ModuleMetadataStorage MetadataStorage { get; }

    [NotNull]
    public CorBreakpointsManager BreakpointsManager { get; }

    [NotNull]
    public CorStepper Stepper { get; }

    /// <summary>
    /// Asked first on a breakpoint hit, before the queued-callback check; Any stops at the first
    /// handler that returns true.
    /// </summary>
    [NotNull]
    public IEnumerable<IEarlyBreakpointHandler> EarlyBreakpointHandlers { get; }

    /// <summary>
    /// Asked after the queued-callback check and before user breakpoint lookup; the first handler
    /// returning true consumes the hit.
    /// </summary>
    [NotNull]
    public IEnumerable<IBreakpointHandler> BreakpointHandlers { get; }

    /// <summary>
    /// Entry point for every managed callback; callback types without a case fall through with
    /// Continue left as the argument set it.
    /// </summary>
    [NotNull]
    public HResults OnEvent(ManagedCallbackType eventid, CorEventArgs args)
    {
      if (Logger.IsTraceEnabled())
        Logger.Trace($"Callback {eventid} received");
      try
      {
        switch (eventid)
        {
          case ManagedCallbackType.OnCreateProcess:
            OnCreateProcess((CorProcessEventArgs)args);
            break;
          case ManagedCallbackType.OnCreateAppDomain:
            OnCreateAppDomain((CorAppDomainEventArgs)args);
            break;
          case ManagedCallbackType.OnAppDomainExit:
            OnAppDomainExit((CorAppDomainEventArgs)args);
            break;
          case ManagedCallbackType.OnAssemblyLoad:
            OnAssemblyLoad((CorAssemblyEventArgs)args);
            break;
          case ManagedCallbackType.OnAssemblyUnload:
            OnAssemblyUnload((CorAssemblyEventArgs)args);
            break;
          case ManagedCallbackType.OnCreateThread:
            OnCreateThread((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.OnThreadExit:
            OnThreadExit((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.OnModuleLoad:
            OnModuleLoad((CorModuleEventArgs)args);
            break;
          case ManagedCallbackType.OnModuleUnload:
            OnModuleUnload((CorModuleEventArgs)args);
            break;
          case ManagedCallbackType.OnClassLoad:
            OnClassLoad((CorClassEventArgs)args);
            break;
          case ManagedCallbackType.OnProcessExit:
            OnProcessExit((CorProcessEventArgs)args);
            break;
          case ManagedCallbackType.OnUpdateModuleSymbols:
            OnUpdateModuleSymbols((CorUpdateModuleSymbolsEventArgs)args);
            break;
          case ManagedCallbackType.OnDebuggerError:
            OnDebuggerError((CorDebuggerErrorEventArgs)args);
            break;
          case ManagedCallbackType.OnBreakpoint:
            OnBreakpoint((CorBreakpointEventArgs)args);
            break;
          case ManagedCallbackType.OnStepComplete:
            OnStepComplete((CorStepCompleteEventArgs)args);
            break;
          case ManagedCallbackType.OnBreak:
            OnBreak((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.OnNameChange:
            OnNameChange((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.OnEvalComplete:
            OnEvalComplete((CorEvalEventArgs)args);
            break;
          case ManagedCallbackType.OnEvalException:
            OnEvalException((CorEvalEventArgs)args);
            break;
          case ManagedCallbackType.OnLogMessage:
            OnLogMessage((CorLogMessageEventArgs)args);
            break;
          case ManagedCallbackType.OnException2:
            OnException2((CorException2EventArgs)args);
            break;
          case ManagedCallbackType.OnCustomNotification:
            OnCustomNotification((CorCustomNotificationEventArg)args);
            break;
        }
        // Handlers that stop the target leave Continue false, so the process stays paused until a
        // later resume; outside Debug kind nothing is resumed here.
        if (Session.Options.DebugKind == DebuggerOptions.DebugKind.Debug && args.Continue)
        {
          HResultsEx.AssertSucceeded(args.Controller.Continue(0),
            "Could not Continue debugger after processing a debugger managed event callback with event's Continue status set to True.");
        }
        return HResults.S_OK;
      }
      catch (COMException e) when (e.HResult == unchecked((int) 0x80131301))
      {
        // Reached only for the single HRESULT that this log line attributes to a terminated
        // process; the callback still reports success.
        Logger.Trace($"Failed to process runtime event: {eventid}, because process is terminated");
        return HResults.S_OK;
      }
      catch (Exception e) when (Session.HasExited)
      {
        // Any other exception is swallowed only once the session has exited; while it is alive the
        // exception propagates to the caller.
        Logger.Warn(e, ExceptionOrigin.OuterWorld,
          $"Failed to process runtime event: {eventid}. But session is terminated");
        return HResults.S_OK;
      }
      finally
      {
        if (Logger.IsTraceEnabled())
          Logger.Trace($"Process Callback {eventid} finished");
      }
    }

    /// <summary>
    /// Called once per debuggee process; configures JIT flags and logging, marks the session
    /// started and wires the outside-my-code exception option.
    /// </summary>
    public void OnCreateProcess(CorProcessEventArgs e)
    {
      Logger.Trace($"{nameof(OnCreateProcess)} called");
      var corDebugProcess2 = e.Process.QueryInteface<ICorDebugProcess2>();
      // One failure code is logged as the attach case; any other failure is only traced, so
      // process creation never fails on this call.
      var hr = corDebugProcess2.SetDesiredNGENCompilerFlags((uint)CorDebugJITCompilerFlags.CORDEBUG_JIT_DISABLE_OPTIMIZATION);
      if (hr == unchecked((int)0x80131C13))
      {
        Logger.Trace("The debugger is on the attach operation, SetDesiredNGENCompilerFlags won't do.");
      }
      else
      {
        var exception = hr.GetExceptionIfFailed("Unexpected error calling SetDesiredNGENCompilerFlags.");
        if (exception != null)
          Logger.Trace(exception.Message);
      }
      // In Debug kind a failure to enable log messages throws, and OnEvent then handles it.
      if (Session.Options.DebugKind == DebuggerOptions.DebugKind.Debug)
        HResultsEx.AssertSucceeded(e.Process.EnableLogMessages(1), "Could not enable log messages on the process.");
      e.Continue = true;
      Session.OnStarted();
      // If the session's process lacks ICorDebugProcess8, the outside-my-code exception option is
      // never applied.
      if (!(Session.CorProcess is ICorDebugProcess8 corDebugProcess8))
      {
        Logger.Info("CorDebugProcess is not ICorDebugProcess8");
        return;
      }
      // Subscribed for the session lifetime, so each new value of the option reaches the process;
      // errors are logged inside the callback so a failing toggle doesn't throw into the property.
      Session.Options.ProcessExceptionsOutsideMyCode.Advise(Session.Lifetime, breakOnOutsideException =>
      {
        try
        {
          Logger.Info($"Set EnableExceptionCallbacksOutsideOfMyCode {breakOnOutsideException}");
          HResultsEx.AssertSucceeded(corDebugProcess8.EnableExceptionCallbacksOutsideOfMyCode(breakOnOutsideException.ToInt()),
            "process8.EnableExceptionCallbacksOutsideOfMyCode(enabled.ToInt())");
        }
        catch (Exception ex)
        {
          Logger.Error(ex, "Failed to EnableExceptionCallbacksOutsideOfMyCode");
        }
      });
    }

    /// <summary>
    /// Continue is not set, so OnEvent does not resume a process that has already exited.
    /// </summary>
    public void OnProcessExit(CorProcessEventArgs e)
    {
      Session.SetCanTerminateCorDebug();
      Logger.Info("Target process exited");
      var args = new TargetEventArgs(TargetEventType.TargetExited);
      // Pending evaluations are told about the exit before the exit event is raised to clients.
      Session.NotifyExitDuringEval();
      Session.OnTargetEvent(args);
    }

    public void OnCreateAppDomain(CorAppDomainEventArgs e)
    {
      var corDebugAppDomain = e.AppDomain;
      var domainId = corDebugAppDomain.GetID();
      var name = corDebugAppDomain.GetName();
      // The domain is registered before Attach, so later module and assembly callbacks can find
      // it.
      AppDomainsManager.GetOrCreateAppDomainInfo(corDebugAppDomain);
      HResultsEx.AssertSucceeded(corDebugAppDomain.Attach(), "e.AppDomain.Attach()");
      e.Continue = true;
      Session.OnDebuggerOutput(false, $"Loaded application domain '{name} (id {domainId})'\n");
    }

    public void OnAppDomainExit(CorAppDomainEventArgs e)
    {
      var corDebugAppDomain = e.AppDomain;
      var domainId = corDebugAppDomain.GetID();
      var name = corDebugAppDomain.GetName();
      // Cleanup runs in the debugging helper first; a domain missing from the manager's map is
      // only traced, not treated as an error.
      Session.CorDebuggingHelper.RemoveDomain(corDebugAppDomain);
      if (!AppDomainsManager.RemoveAppDomianInfo(corDebugAppDomain))
      {
        Logger.Trace("Failed to unload app domain {0} (id {1}) because it's not found in map. Possibly already unloaded.",name, domainId);
      }
      e.Continue = true;
      Session.OnDebuggerOutput(false, $"Unloaded application domain '{name} (id {domainId})'\n");
    }

    public void OnAssemblyLoad(CorAssemblyEventArgs e)
    {
      var ca = e.Assembly;
      var name = ca.GetName();
      Session.OnDebuggerOutput(false, "Loaded Assembly '" + name + "'\n");
      // The assembly is registered in every case; a Roslyn metadata reference is attached only
      // when the session recognises the name, which is parsed as a file path.
      var workItem = AppDomainsManager.GetOrCreateAssemblyInfo(ca);
      if (Session.IsKnownAssembly(name))
      {
        var path = FileSystemPath.TryParse(name);
        workItem.MetadataReferenceForRoslyn = new MetadataReferenceForRoslyn(path);
      }
      e.Continue = true;
    }

    public void OnAssemblyUnload(CorAssemblyEventArgs e)
    {
      var ca = e.Assembly;
      var name = ca.GetName();
      Session.OnDebuggerOutput(false, "Unloaded Module '" + name + "'\n");
      // Removes the assembly's record; output is written before removal and Continue is set in all
      // cases.
      AppDomainsManager.RemoveAssemblyInfo(ca);
      e.Continue = true;
    }

    /// <summary>
    /// Registers the module, sets up symbols, Just My Code, Razor path resolvers and module-loaded
    /// notification, then binds pending breakpoints to it.
    /// </summary>
    public void OnModuleLoad(CorModuleEventArgs e)
    {
      var module = e.Module;
      var module2 = module;
      var corDebugAppDomain = e.AppDomain;
      var domainId = corDebugAppDomain.GetID();
      var name1 = corDebugAppDomain.GetName();
      var moduleSourcePath = FileSystemPath.TryParse(module2.GetName());

      // Set JIT optimization on module load.
      if (Session.Options.DebugKind == DebuggerOptions.DebugKind.Debug && Session.Options.DisableJitOptimizationOnModuleLoad)
      {
        // Runs only in Debug kind with the option on; a failure is traced and never stops the
        // load.
        var hr = module2.QueryInteface<ICorDebugModule2>().SetJITCompilerFlags(
          (uint) (CorDebugJITCompilerFlags.CORDEBUG_JIT_DISABLE_OPTIMIZATION &
            CorDebugJITCompilerFlags.CORDEBUG_JIT_ENABLE_ENC));
        if (HResultHelpers.FAILED(hr))
        {
          // This one HRESULT is reported as a ZAP module; any other failure logs the rendered
          // exception message.
          if (hr == unchecked((int) 0x80131513))
          {
            Logger.Trace(
              $"Could not set CORDEBUG_JIT_DISABLE_OPTIMIZATION for the Module {moduleSourcePath.QuoteIfNeeded()} because it's a ZAP module.");
          }
          else
          {
            Logger.Trace(
              $"Unexpected error setting CORDEBUG_JIT_DISABLE_OPTIMIZATION for the Module {moduleSourcePath.QuoteIfNeeded()}. " +
              hr.GetExceptionIfFailed().RenderException().Message);
          }
        }
      }

      Session.OnDebuggerOutput(false,
        $"Loading module {moduleSourcePath} in application domain {domainId}:{name1}\n");

      // Symbols count as loaded only if the module info already has a reader at this point.
      var symbolsLoaded = false;
      var moduleInfo = AppDomainsManager.GetOrCreateModuleInfo(module2);
      var symbolReader = moduleInfo.Reader;
      if (symbolReader != null)
      {
        Session.OnDebuggerOutput(false, $"Symbols for module {moduleSourcePath.QuoteIfNeeded()} loaded\n");
        symbolsLoaded = true;
        if (Session.Options.EnableHeuristicPathResolve)
        {
          // Each document URL from the PDB feeds the heuristic resolver, which later maps source
          // paths that don't match exactly.
          foreach (var documentInfo in symbolReader.GetDocuments())
            HeuristicPathResolver.AddDocumentInfo(documentInfo.URL);
        }
      }
      else
      {
        Session.OnDebuggerOutput(false,
          $"Pdb file for assembly {moduleSourcePath.FullPath} was not found or failed to read\n");
      }
      // A module without symbols is marked as non-user code, so Just My Code stepping skips it.
      if (Session.Options.DebugKind == DebuggerOptions.DebugKind.Debug)
        module2.SetJustMyCode(symbolsLoaded);

      var moduleMetadata = MetadataStorage.GetModuleMetadata(module2);
      var metadataAssembly = moduleMetadata?.MetadataAssembly;
      if (metadataAssembly != null)
      {
        // A Razor resolver is created for any module with metadata, even one whose assembly name
        // is missing.
        RazorPathResolverManager.CreateAndAddResolver(moduleMetadata);
        // Without an assembly name, no load notification is raised and no breakpoints are bound
        // for this module.
        if (metadataAssembly.AssemblyName == null)
        {
          Logger.Trace("Module {0} doesn't have metadata or valid assembly name", moduleSourcePath);
        }
        else
        {
          Session.RaiseModuleLoaded(new ModuleLoadedEventArgs(
            new AssemblyName(metadataAssembly.AssemblyName.FullName), metadataAssembly.Location?.FileAccessPath,
            name1));
          // Try to set symbols for in memory module
          if (module.IsInMemory())
          {
            // Uses the provider's cached result when present; otherwise blocks this callback until
            // the output assemblies are fetched.
            var outputAssembliesInfo = myOutputAssembliesProvider.CachedOutputAssembliesInfo;
            if (outputAssembliesInfo == null)
            {
              Logger.Trace("GetOutputAssemblies started");
              outputAssembliesInfo = myOutputAssembliesProvider.GetOutputAssemblies().Result;
              Logger.Trace("GetOutputAssemblies finished");
            }
            var assemblyDir = outputAssembliesInfo.TryGetProjectDirectory(metadataAssembly.AssemblyName).Location;
            // When no project directory is known for the assembly, the existing reader is kept.
            if (!assemblyDir.IsNullOrEmpty())
            {
              // Replaces the module's reader with one built from the project's output directory
              // using the session's symbol kind.
              moduleInfo.Reader = Session.SymbolReaderFactory.CreateManagedSymbolReaderForAssembly(assemblyDir, Session.SymbolsKind, moduleMetadata, Session.PathConverter);
            }
          }
          // Runs after any reader replacement, for every module that has a valid assembly name.
          BreakpointsManager.BindBreakEventsForModule(module2);
        }
      }
      e.Continue = true;
    }

    /// <summary>
    /// Handles symbols delivered as a stream, typically for dynamic or in-memory modules, and
    /// rebinds breakpoints once a reader is set.
    /// </summary>
    public void OnUpdateModuleSymbols(CorUpdateModuleSymbolsEventArgs e)
    {
      // Set first so that an early return or a caught failure still lets OnEvent resume the
      // target.
      e.Continue = true;
      // Only argument objects tagged as module-load or symbol-update callbacks are processed.
      if (e.CallbackType != ManagedCallbackType.OnModuleLoad && e.CallbackType != ManagedCallbackType.OnUpdateModuleSymbols)
      {
        return;
      }
      try
      {
        // The symbol stream is copied into memory and disposed when the block ends.
        using (var memoryStream = e.Stream.ToMemoryStream())
        {
          var moduleMetadata = MetadataStorage.GetModuleMetadata(e.Module);
          if (moduleMetadata != null)
            RazorPathResolverManager.CreateAndAddResolver(moduleMetadata);
          // The stream is always read as Pdb, whatever symbol kind the session uses elsewhere.
          var managedSymbolReader = Session.SymbolReaderFactory.CreateManagedSymbolReader(memoryStream,
            DebuggerOptions.DebugSymbolsKind.Pdb, moduleMetadata, Session.PathConverter);
          var corDebugModule = e.Module;
          var moduleName = corDebugModule.GetName();
          var corModuleInfo = AppDomainsManager.GetOrCreateModuleInfo(corDebugModule);
          if (managedSymbolReader == null)
          {
            Logger.Trace("Could not create reader for module " + moduleName);
          }
          else
          {
            if (Session.Options.EnableHeuristicPathResolve)
            {
              foreach (var documentInfo in managedSymbolReader.GetDocuments())
                HeuristicPathResolver.AddDocumentInfo(documentInfo.URL);
            }
          }
          // The new reader, null or not, replaces any earlier one, and the module is then marked
          // as user code.
          corModuleInfo.Reader = managedSymbolReader;
          corDebugModule.SetJustMyCode(true);
          Logger.Trace("The reader is successfully created for module: " + moduleName);
          BreakpointsManager.BindBreakEventsForModule(corDebugModule);
        }
      }
      catch (Exception e1)
      {
        // Any failure is logged only; Continue was already set to true.
        Logger.Error(e1, "Failed to process OnUpdateModuleSymbols");
      }
    }

    /// <summary>
    /// Unbinds breakpoints, removes the module record and raises module-unloaded when metadata with
    /// an assembly name exists.
    /// </summary>
    public void OnModuleUnload(CorModuleEventArgs e)
    {
      var corDebugAppDomain = e.AppDomain;
      var corDebugAppDomain1 = corDebugAppDomain;
      var domainId = corDebugAppDomain1.GetID();
      var module = e.Module;
      var appDomainName = corDebugAppDomain1.GetName();
      var moduleSourcePath = FileSystemPath.TryParse(module.GetName());

      // An unknown domain stops the unload before breakpoints are touched.
      var appDomainInfo = AppDomainsManager.TryGetAppDomainInfo(corDebugAppDomain);
      if (appDomainInfo == null)
      {
        Logger.Trace(
          "Failed unload module {0} for app domain {1} (id {2}) because app domain was not found or already unloaded\n",
          moduleSourcePath, appDomainName, domainId);
        return;
      }

      // Unbinding happens before the module lookup, so breakpoints are released even when the
      // module record is already gone.
      BreakpointsManager.UnbindBreakEventsForModule(module);
      var corModuleInfo = appDomainInfo.TryGetModuleInfo(e.Module);
      if (corModuleInfo == null)
      {
        Logger.Trace(
          "Failed unload module {0} for app domain {1} (id {2}) because the module was not found or already unloaded\n",
          moduleSourcePath, appDomainName, domainId);
        return;
      }

      appDomainInfo.RemoveModuleInfo(module);
      // Metadata is looked up after the module record is removed; a module without metadata is
      // dropped with no notification.
      var metadataForModule = MetadataStorage.GetMetadataForModule(module);
      if (metadataForModule != null)
      {
        if (metadataForModule.AssemblyName == null)
        {
          Logger.Trace("Module {0} doesn't have metadata or valid assembly name", moduleSourcePath);
          return;
        }
        Session.RaiseModuleUnloaded(new ModuleLoadedEventArgs(
          new AssemblyName(metadataForModule.AssemblyName.FullName), metadataForModule.Location?.FileAccessPath,
          appDomainName));
      }
    }

    public unsafe void OnCreateThread(CorThreadEventArgs e)
    {
      uint pThreadId;
      // A failure to read the thread ID throws to OnEvent.
      HResultsEx.AssertSucceeded(e.Thread.GetID(&pThreadId), "Could not get the ID of a Thread.");
      Session.OnDebuggerOutput(false, $"Started Thread {pThreadId}\n");
      e.Continue = true;
    }

    public unsafe void OnThreadExit(CorThreadEventArgs e)
    {
      uint pThreadId;
      HResultsEx.AssertSucceeded(e.Thread.GetID(&pThreadId), "Could not get the ID of a Thread.");
      ThreadInfo threadInfo;
      // A thread ID that isn't in the session table is ignored.
      Session.Threads.TryRemove(pThreadId, out threadInfo);
      Session.OnDebuggerOutput(false, $"Exited Thread {pThreadId}\n");
    }

    public void OnCustomNotification(CorCustomNotificationEventArg e)
    {
      // Always resumes; the notification only updates session state.
      e.Continue = true;
      try
      {
        var currentCustomDebuggerNotification = e.Thread.GetCurrentCustomDebuggerNotification();
        // A cross-thread dependency is reported only when a notification object exists, the
        // session is stopped and an evaluation is running.
        if (currentCustomDebuggerNotification == null)
          return;
        if (Session.IsRunning)
          return;
        if (!Session.IsEvaluating)
          return;
        Session.NotifyCrossThreadDependency(e.Thread);
      }
      catch (Exception ex)
      {
        // Failures are logged and the target still resumes.
        Logger.Error("Failed to process CustomDebuggerNotification event", ex);
      }
    }

    public void OnDebuggerError(CorDebuggerErrorEventArgs e)
    {
      // The HRESULT is expanded to a full message and written as error output.
      var msg = HResultHelpers.GetFullMessageForHr((HResults) e.HResult);
      Session.OnDebuggerOutput(true, "Debugger Error: " + msg + "\n");
    }

    /// <summary>
    /// Intentionally empty; Continue keeps the value the argument arrived with.
    /// </summary>
    public void OnNameChange(CorThreadEventArgs e)
    {
    }

    public void OnEvalComplete(CorEvalEventArgs e)
    {
      // The debuggee timestamp is bumped before any sink sees the result.
      Session.IncrementDebuggeeTimestamp();

      var sinks = Session.GetSinks();
      // Each sink runs in its own try block, so one failing sink doesn't keep the others from the
      // result.
      foreach (var corEvalEvents in sinks)
      {
        try
        {
          corEvalEvents.OnComplete(this, e);
        }
        catch (Exception ex)
        {
          Logger.Error(ex);
        }
      }

      // Left false so OnEvent does not resume; the target stays stopped after an evaluation ends.
      e.Continue = false;
    }

    public void OnEvalException(CorEvalEventArgs e)
    {
      // Same pattern as evaluation completion, except Continue is not changed here.
      Session.IncrementDebuggeeTimestamp();
      var sinks = Session.GetSinks();
      foreach (var corEvalEvents in sinks)
      {
        try
        {
          corEvalEvents.OnException(this, e);
        }
        catch (Exception ex)
        {
          Logger.Error(ex);
        }
      }
    }

    public void OnLogMessage(CorLogMessageEventArgs e)
    {
      // Forwards the log level, switch name and text, then lets the target resume.
      Session.OnTargetDebug(e.Level, e.LogSwitchName, e.Message);
      e.Continue = true;
    }

    public void OnClassLoad(CorClassEventArgs args)
    {
      var corDebugModule = args.Class.GetModule();
      var moduleName = corDebugModule.GetName();
      Logger.Trace("Class load event received for module " + moduleName +
                   ". Resetting it's metadata.");
      // The module's cached metadata is cleared on every class load so later reads see the new
      // type; Continue is not set here.
      MetadataStorage.ClearMetadataForModule(corDebugModule);
    }

    /// <summary>
    /// Decides from the exception callback type and catchpoints whether to stop; first-chance
    /// callbacks never stop here.
    /// </summary>
    public void OnException2(CorException2EventArgs e)
    {
      // Exceptions raised during an evaluation under lock never stop the target.
      if (Session.IsEvaluatingUnderLock())
      {
        // Just continue as we don't want to catch-stop during evaluation
        e.Continue = true;
        return;
      }

      TargetEventArgs args = null;
      var activeFrame = e.Frame;
      // The top frame decides the user-code flag reported with the event; the active frame is
      // where the callback was raised.
      var topFrame = e.Frame.GetTopFrame();

      switch (e.EventType)
      {
          // Example: no catchpoint, active frame in non-user code, BreakOnUserUnhandledExceptions
          // on and a user frame higher up gives a thrown-exception event flagged as
          // user-unhandled.
          case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_CATCH_HANDLER_FOUND:
            var activeFrameIsUserCode = activeFrame.IsUserCodeFrame();
            var ce = Session.GetCatchpoint(e);
            // This branch stops unless a catchpoint exists that is enabled, not Just My Code, and
            // whose VerifyBreakActionOnHit returns true.
            if (!activeFrameIsUserCode && Session.Options.BreakOnUserUnhandledExceptions && e.Frame.HasUserCodeFrameHigher())
            {
              if (ce == null || !ce.Enabled || ce.JustMyCode || !ce.VerifyBreakActionOnHit())
              {
                args = new ExceptionTargetEventArgs(TargetEventType.ExceptionThrown, true, topFrame.IsUserCodeFrame());
              }
            }
            else if (ce != null && ce.VerifyBreakActionOnHit() == false && ce.Enabled)
            {
              // An enabled catchpoint whose check returned false stops only if it is not Just My
              // Code or the top frame is user code.
              if (!ce.JustMyCode || topFrame.IsUserCodeFrame())
                args = new ExceptionTargetEventArgs(TargetEventType.ExceptionThrown, !activeFrameIsUserCode,
                  topFrame.IsUserCodeFrame());
            }

            break;
          case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_UNHANDLED:
            // A truly unhandled exception stops only when that option is on.
            if (Session.Options.BreakOnUnhandledExceptions)
              args = new ExceptionTargetEventArgs(TargetEventType.UnhandledException, false, topFrame.IsUserCodeFrame());
            break;
          case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_FIRST_CHANCE:
          case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_USER_FIRST_CHANCE:
            break;
        }

      // No event means Continue stays as it came in, and the target is not held by this handler.
      if (args == null)
      {
        return;
      }

      // Session caches are reset, the target is held, steppers are cancelled and the throwing
      // thread made active before the event is raised.
      Session.ResetTimeStampHandlesAndThreads();
      e.Continue = false;
      Stepper.DeactivateAll();
      Stepper.SetActiveThread(e.Thread);
      args.Process = Session.GetProcessInfo();
      args.Thread = Session.GetThread(e.Thread);
      args.Backtrace = new Backtrace(new CorBacktrace(e.Thread, Session));
      Session.OnTargetEvent(args);

    }

    /// <summary>
    /// Decides on the helper thread whether a breakpoint hit should stop the debuggee or resume all
    /// threads.
    /// </summary>
    public void OnBreakpoint(CorBreakpointEventArgs e)
    {
      // Breakpoints hit during an evaluation under lock are passed over.
      if (Session.IsEvaluatingUnderLock())
      {
        // Just continue as we don't want to break during evaluation
        e.Continue = true;
        return;
      }

      // Stop all threads by default
      e.Continue = false;
      // The decision runs on the helper thread; this callback returns with Continue false, so
      // OnEvent does not resume the process.
      Session.QueueToHelperThread(() =>
      {
        Session.ResetTimeStampHandlesAndThreads();
        var corDebugProcess = e.Thread.GetProcess();
        // If the breakpoint is associated with a step request, ignore it.
        if (EarlyBreakpointHandlers.Any(breakpointHandler => breakpointHandler.TryHandleBreakpoint(e.Thread, e.Breakpoint)))
          return;
        // When other callbacks are queued for this thread, all threads are resumed and this hit is
        // dropped.
        if (corDebugProcess.HasQueuedCallbacks(e.Thread))
        {
          corDebugProcess.ContinueAllThreads(null, false);
          return;
        }
        if (BreakpointHandlers.Any(breakpointHandler => breakpointHandler.TryHandleBreakpoint(e.Thread, e.Breakpoint)))
          return;
        // Looked up only after both handler sets declined the hit.
        var breakpoint = BreakpointsManager.GetBreakpoint(e.Breakpoint);
        // Calculate ConditionExpressionValue (if needed) and decide whether to continue on this breakpoint or send an event
        try
        {
          // A hit with no matching user breakpoint, or whose condition says to continue, resumes
          // every thread.
          if (breakpoint == null || BreakpointsManager.ShouldContinueOnBreakpoint(e.Thread, e.Breakpoint))
          {
            corDebugProcess.ContinueAllThreads(null, false);
            return;
          }
        }
        catch (Exception ex)
        {
          // If the condition check throws, the code falls through and stops at the breakpoint.
          Logger.Error(ex, "ShouldContinueOnBreakpoint() has thrown an exception");
        }
        // We didn't continue, so stop all steppers
        Stepper.DeactivateAll();
        // Steppers are cancelled before the hit thread becomes active, so a pending step doesn't
        // fire after this stop.
        Stepper.SetActiveThread(e.Thread);
        // Breakpoint hit and needs to be handled
        var args = new TargetEventArgs(breakpoint == null ? TargetEventType.TargetHitUnknownBreakpoint : TargetEventType.TargetHitBreakpoint)
        {
          Process = Session.GetProcessInfo(),
          Thread = Session.GetThread(e.Thread),
          Backtrace = new Backtrace(new CorBacktrace(e.Thread, Session)),
          BreakEvent = breakpoint
        };
        Session.OnTargetEvent(args);
      });
    }

    /// <summary>
    /// Lets the stepper and step helpers consume a completed step before reporting a stop.
    /// </summary>
    public void OnStepComplete(CorStepCompleteEventArgs e)
    {
      // Steps completed during an evaluation under lock are passed over.
      if (Session.IsEvaluatingUnderLock())
      {
        // Just continue as we don't want to step during evaluation
        e.Continue = true;
        return;
      }

      // Stop all threads by default
      e.Continue = false;
      // Work moves to the helper thread; Continue is already false, so the target stays held until
      // the stepper or a client resumes it.
      Session.QueueToHelperThread(() =>
      {
        var thread = e.Thread;

        // Ask helpers to handle steps
        if (Stepper.HandleStepComplete(thread, e.Stepper, e.StepReason))
        {
          // The stepper consumed this completion, for example by starting another step, so no stop
          // event is raised.
          return;
        }

        // Caches are reset only once the step is known to end in a stop.
        Session.ResetTimeStampHandlesAndThreads();
        //Step is completed and it will change the thread
        Stepper.SetActiveThread(thread);
        var backtrace = new Backtrace(new CorBacktrace(thread, Session));
        var debugThread = Session.GetThread(thread);

        // Step helpers see the backtrace and thread ID; the first one returning true suppresses
        // the stop event.
        if (Session.StepHelpers.Any(helper => helper.ProcessStateOnStepCompleted(backtrace, debugThread.Id)))
          return;

        // Reported as a plain stop, with no breakpoint attached.
        var args = new TargetEventArgs(TargetEventType.TargetStopped)
        {
          Process = Session.GetProcessInfo(),
          Thread = debugThread,
          Backtrace = backtrace
        };
        Session.OnTargetEvent(args);
      });
    }

    /// <summary>
    /// Handles a break request by reporting the target as interrupted on the thread the runtime
    /// supplied.
    /// </summary>
    public void OnBreak(CorThreadEventArgs e)
    {
      // A break during an evaluation under lock is passed over.
      if (Session.IsEvaluatingUnderLock())
      {
        // Just continue as we don't want to break during evaluation
        e.Continue = true;
        return;
      }

      // Stop all threads by default.
      e.Continue = false;
      Session.QueueToHelperThread(() =>
      {
        Session.ResetTimeStampHandlesAndThreads();
        // Unlike breakpoint and exception stops, active steppers are not deactivated here.
        Stepper.SetActiveThread(e.Thread);
        var args = new TargetEventArgs(TargetEventType.TargetInterrupted)
        {
          Process = Session.GetProcessInfo(),
          Thread = Session.GetThread(e.Thread),
          Backtrace = new Backtrace(new CorBacktrace(e.Thread, Session))
        };
        Session.OnTargetEvent(args);
      });
    }
  }
}
