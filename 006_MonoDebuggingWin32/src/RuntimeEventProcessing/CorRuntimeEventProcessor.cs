/*
 * Turns each managed debugging callback from the runtime into updates of the session's bookkeeping
 * and into target events for the client. OnEvent is the single entry point: it casts the event
 * arguments to the type that matches the callback kind and hands them to one handler. Each handler
 * records in the arguments' Continue flag whether the debuggee may run on, and OnEvent acts on
 * that flag after the handler returns. Handlers share state through the session, the app-domain
 * manager, the breakpoint manager, the stepper and the threads manager. Breakpoint and
 * step-complete events do their real work later, on the session's helper thread, while the process
 * stays stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Eventing;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Backend.Threads;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Breakpoints;
using Mono.Debugging.Win32.CorAppDomainsInfo;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.Steppers;
using Mono.Debugging.Win32.Steppers.Impl;
using Mono.Debugging.Win32.Utils;
using SharpGen.Runtime;
using Thread = System.Threading.Thread;

namespace Mono.Debugging.Win32.RuntimeEventProcessing
{
  /// <summary>
  /// Session component that receives the runtime's managed callbacks. One instance holds the
  /// managers it needs; the two injected properties are filled after construction, so the
  /// constructor and anything it calls must not use them.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorRuntimeEventProcessor
  {
    /// <summary>
    /// Set by injection rather than the constructor. Used to pick the active thread and to turn a
    /// native thread into the client's thread object whenever the target stops.
    /// </summary>
    [Injected]
    internal IThreadsManager<ICorDebugThread> ThreadsManager { get; set; }

    /// <summary>
    /// Classifies a frame as external code or not. OnException2 and HasUserCodeFrameHigher rely on
    /// this to decide whether an exception counts as thrown or handled in user code.
    /// </summary>
    [Injected]
    internal CorExternalCodeInfoProvider ExternalCodeInfoProvider { get; set; }

    /// <summary>
    /// Gives the compiled output assemblies, so that a module loaded from memory can get its
    /// symbols from a file on disk.
    /// </summary>
    private readonly IOutputAssembliesProvider myOutputAssembliesProvider;

    public ILogger Logger { get; }

    public CorDebuggerSession Session { get; }

    public CorAppDomainsManager AppDomainsManager { get; }

    public HeuristicPathResolver HeuristicPathResolver { get; }

    public RazorFilePathResolverManager RazorPathResolverManager { get; }

    public ModuleMetadataStorage MetadataStorage { get; }

    public CorBreakpointsManager BreakpointsManager { get; }

    public CorStepper Stepper { get; }

    /// <summary>
    /// Asked before the queued-callback check and before the regular handlers in OnBreakpoint; the
    /// first one that returns true ends processing of that breakpoint.
    /// </summary>
    public IEnumerable<IEarlyBreakpointHandler> EarlyBreakpointHandlers { get; }

    /// <summary>
    /// Asked only after the early handlers, and only when the process has no queued callbacks for
    /// the thread; again the first one that returns true wins.
    /// </summary>
    public IEnumerable<IBreakpointHandler> BreakpointHandlers { get; }

    public CorRuntimeEventProcessor(ILogger logger,
      [NotNull] CorDebuggerSession session,
      [NotNull] CorAppDomainsManager appDomainsManager,
      [NotNull] HeuristicPathResolver heuristicPathResolver,
      [NotNull] RazorFilePathResolverManager razorPathResolverManager,
      [NotNull] ModuleMetadataStorage metadataStorage,
      [NotNull] CorBreakpointsManager breakpointsManager,
      [NotNull] CorStepper stepper,
      [NotNull] [ItemNotNull] IEnumerable<IEarlyBreakpointHandler> earlyBreakpointHandlers,
      [NotNull] [ItemNotNull] IEnumerable<IBreakpointHandler> breakpointHandlers,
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

    /// <summary>
    /// Fired at the end of OnFunctionRemapComplete, after the breakpoints of every matching module
    /// have been rebound and Continue has been set to true.
    /// </summary>
    public ISignal<CorFunctionRemapCompleteEventArgs> OnFunctionRemapCompleteCalled { get; } =
      new Signal<CorFunctionRemapCompleteEventArgs>();

    /// <summary>
    /// Dispatches one callback and then resumes the process only in Run mode and only when the
    /// handler left Continue true. Callback kinds not listed in the switch reach that check
    /// untouched. A COMException for a terminated process, and any exception once the session has
    /// exited, is logged and swallowed. Any other exception propagates to the caller. When the call
    /// returns normally the result is always S_OK.
    /// </summary>
    public HResults OnEvent(ManagedCallbackType eventid, CorEventArgs args)
    {
      Logger.Trace("Callback {0} received", eventid);
      try
      {
        switch (eventid)
        {
          // Process events
          case ManagedCallbackType.CreateProcess:
            OnCreateProcess((CorProcessEventArgs)args);
            break;
          // AppDomain events
          case ManagedCallbackType.CreateAppDomain:
            OnCreateAppDomain((CorAppDomainEventArgs)args);
            break;
          case ManagedCallbackType.ExitAppDomain:
            OnAppDomainExit((CorAppDomainEventArgs)args);
            break;
          // Assembly events
          case ManagedCallbackType.LoadAssembly:
            OnAssemblyLoad((CorAssemblyEventArgs)args);
            break;
          case ManagedCallbackType.UnloadAssembly:
            OnAssemblyUnload((CorAssemblyEventArgs)args);
            break;
          //Thread events
          case ManagedCallbackType.CreateThread:
            OnCreateThread((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.ExitThread:
            OnThreadExit((CorThreadEventArgs)args);
            break;
          // Module event
          case ManagedCallbackType.LoadModule:
            OnModuleLoad((CorModuleEventArgs)args);
            break;
          case ManagedCallbackType.UnloadModule:
            OnModuleUnload((CorModuleEventArgs)args);
            break;
          case ManagedCallbackType.LoadClass:
            OnClassLoad((CorClassEventArgs)args);
            break;
          case ManagedCallbackType.ExitProcess:
            OnProcessExit((CorProcessEventArgs)args);
            break;

          // Symbol events
          case ManagedCallbackType.UpdateModuleSymbols:
            OnUpdateModuleSymbols((CorUpdateModuleSymbolsEventArgs)args);
            break;

          case ManagedCallbackType.DebuggerError:
            OnDebuggerError((CorDebuggerErrorEventArgs)args);
            break;
          case ManagedCallbackType.Breakpoint:
            OnBreakpoint((CorBreakpointEventArgs)args);
            break;
          case ManagedCallbackType.StepComplete:
            OnStepComplete((CorStepCompleteEventArgs)args);
            break;
          case ManagedCallbackType.Break:
            OnBreak((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.NameChange:
            OnNameChange((CorThreadEventArgs)args);
            break;
          case ManagedCallbackType.EvalComplete:
            OnEvalComplete((CorEvalEventArgs)args);
            break;
          case ManagedCallbackType.EvalException:
            OnEvalException((CorEvalEventArgs)args);
            break;
          case ManagedCallbackType.LogMessage:
            OnLogMessage((CorLogMessageEventArgs)args);
            break;
          case ManagedCallbackType.Exception2:
            OnException2((CorException2EventArgs)args);
            break;
          case ManagedCallbackType.CustomNotification:
            OnCustomNotification((CorCustomNotificationEventArg)args);
            break;
          case ManagedCallbackType.FunctionRemapOpportunity:
            OnFunctionRemapOpportunity((CorFunctionRemapOpportunityEventArgs)args);
            break;
          case ManagedCallbackType.FunctionRemapComplete:
            OnFunctionRemapComplete((CorFunctionRemapCompleteEventArgs)args);
            break;
        }

        // Handlers that queue work or report a stop set Continue to false, so the debuggee stays
        // stopped until that work resumes it. In any other debug kind this method never resumes
        // the process itself.
        if (Session.Options.DebugKind == Client.DebuggerOptions.DebugKind.Run && args.Continue)
        {
          HResultsEx.AssertSucceeded(
            args.Controller.Continue(0), "Could not Continue debugger after processing a debugger managed event callback " +
                                          "with event's Continue status set to True.");
        }
      }
      catch (COMException ce) when ((HResults) ce.HResult == HResults.CORDBG_E_PROCESS_TERMINATED)
      {
        Logger.Trace(string.Format("Failed to process runtime event: {0}, because process is terminated", eventid));
      }
      catch (Exception e) when (Session.HasExited)
      {
        Logger.Warn(e, ExceptionOrigin.OuterWorld, string.Format("Failed to process runtime event: {0}. But session is terminated", eventid));
      }
      finally
      {
        if (ILoggerEx.IsTraceEnabled(Logger))
        {
          Logger.Trace(string.Format("Process Callback {0} finished", eventid));
        }
      }

      return HResults.S_OK;
    }

    /// <summary>
    /// Moves a thread's active frame from an old function version to the new one after Edit and
    /// Continue, using remapping data keyed by module mvid, method token and thread id. The finally
    /// block sets Continue to true on every path, including early returns and exceptions.
    /// </summary>
    public void OnFunctionRemapOpportunity([NotNull] CorFunctionRemapOpportunityEventArgs e)
    {
      try
      {
        var f = e.OldFunction;
        var m = f.GetModule();
        var moduleInfo = Session.AppDomainsManager.GetOrCreateModuleInfo(m);
        var mvid = moduleInfo.Mvid;
        var token = f.GetToken();
        var threadId = e.Thread.GetThreadId();
        var oldIlOffset = e.OldILOffset;
        var oldVersion = e.OldFunction.GetVersionNumber();
        // No entry for this method and thread means nothing asked for a remap here, so the frame
        // is left alone.
        if (!Session.ActiveStatementsRemappingManager.ContainsKey(mvid, token, threadId))
        {
          Logger.Trace("Could not get remapping data for mvid: {0}, token: {1}, threadId: {2}", mvid, token,
            threadId);
          return;
        }

        // The remap is issued on the thread's current active frame through its ICorDebugILFrame2
        // interface.
        var frames = e.Thread.GetActiveFrame().QI<ICorDebugILFrame2>();

        // The lookup also takes the old IL offset and old version. If it fails, the frame is still
        // remapped, but at the unchanged old offset, and an error is logged.
        if (!Session.ActiveStatementsRemappingManager.TryGetNewRemappingData(
          mvid, token, threadId, oldIlOffset, (int)oldVersion, out var rangeData))
        {
          Logger.Error(string.Format("Could not find new IL offset for mvid: {0}, token: {1}, threadId: {2}, offset: {3}",
            mvid, token, threadId, oldIlOffset));
          frames.RemapFunction((uint)oldIlOffset).AssertSucceeded("frame2.RemapFunction((uint) newOffset)");
          return;
        }

        // A leaf statement that is remapped is marked as non-leaf in the remapping manager under
        // the same key plus old offset and version.
        if (rangeData.IsLeaf)
        {
          Session.ActiveStatementsRemappingManager.TrySetIsNonLeaf(mvid, token, threadId, oldIlOffset,
            (int)oldVersion);
        }

        var result = frames.RemapFunction((uint)rangeData.NewIlOffset);
        result.AssertSucceeded("frame2.RemapFunction((uint) newOffset)");
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Failed to process OnFunctionRemapOpportunity");
      }
      finally
      {
        e.Continue = true;
      }
    }

    /// <summary>
    /// Finds every module that shares the remapped function's mvid, such as the same assembly
    /// loaded in several app domains, and rebinds breakpoints in each. Subscribers to the signal
    /// run after Continue is set, and OnEvent reads the flag only after this method returns.
    /// </summary>
    public void OnFunctionRemapComplete(
      [NotNull] CorFunctionRemapCompleteEventArgs e)
    {
      var info = AppDomainsManager.GetOrCreateModuleInfo(e.Function.GetModule());
      foreach (var moduleInfo in AppDomainsInfoUtil.GetModulesForMvid(Session.AppDomainsManager, info.Mvid))
      {
        Session.BreakpointsManager.RebindBreakpointsForModule(moduleInfo.Module);
      }

      e.Continue = true;
      OnFunctionRemapCompleteCalled.Fire(e);
    }

    /// <summary>
    /// First callback for the process. It asks for unoptimized code, enables log messages in Run
    /// mode, marks the session as started and then links the session option for exception callbacks
    /// outside My Code to the runtime.
    /// </summary>
    public void OnCreateProcess(CorProcessEventArgs e)
    {
      Logger.Trace("OnCreateProcess called");

      var hr = e.Process.QueryInterface<ICorDebugProcess2>().SetDesiredNGENCompilerFlags(CorDebugJITCompilerFlags.CORDEBUG_JIT_DISABLE_OPTIMIZATION);
      // This HRESULT means we do an attach operation.
      const int corDbgAttachHr = unchecked((int)0x80131C13);
      // When this HRESULT comes back the call is skipped quietly. Any other failure is only
      // traced, so setting the flags never stops process creation.
      if (hr == corDbgAttachHr)
      {
        Logger.Trace("The debugger is on the attach operation, SetDesiredNGENCompilerFlags won't do.");
      }
      else
      {
        var exceptionIfFailed = HResultHelpers.GetExceptionIfFailed(hr, "Unexpected error calling SetDesiredNGENCompilerFlags.");
        if (exceptionIfFailed != null)
        {
          Logger.Trace(exceptionIfFailed.Message);
        }
      }

      if (Session.Options.DebugKind == Client.DebuggerOptions.DebugKind.Run)
      {
        e.Process.EnableLogMessages(1).AssertSucceeded(
          "Could not enable log messages on the process.");
      }

      // Continue is set before Session.OnStarted, so the event is resumed even if the rest of this
      // method returns early.
      e.Continue = true;
      Session.OnStarted();

      // Needs ICorDebugProcess8; on older runtimes the interface is missing and the option is
      // never passed on.
      var corDebugProcess8 = Session.CorProcess.QI<ICorDebugProcess8>();
      if (corDebugProcess8 == null)
      {
        Logger.Info("CorDebugProcess is not ICorDebugProcess8");
        return;
      }

      // Advise runs the callback for the current value and for every later change while the
      // session lifetime lasts. A failing call is logged and does not end the subscription.
      Session.Options.ProcessExceptionsOutsideMyCode.Advise(Session.Lifetime, breakOnOutsideException =>
      {
        try
        {
          Logger.Info($"Set EnableExceptionCallbacksOutsideOfMyCode {breakOnOutsideException}");
          corDebugProcess8.EnableExceptionCallbacksOutsideOfMyCode(breakOnOutsideException.ToInt())
            .AssertSucceeded("process8.EnableExceptionCallbacksOutsideOfMyCode(enabled.ToInt())");
        }
        catch (Exception ex)
        {
          Logger.Error(ex, "Failed to EnableExceptionCallbacksOutsideOfMyCode");
        }
      });
    }

    /// <summary>
    /// Allows the CorDebug objects to be torn down, ends any pending evaluation and then reports
    /// TargetExited to the client, in that order.
    /// </summary>
    public void OnProcessExit(CorProcessEventArgs e)
    {
      Session.SetCanTerminateCorDebug();

      Logger.Info("Target process exited");
      var ev = new TargetEventArgs(TargetEventType.TargetExited);
      Session.NotifyExitDuringEval();
      Session.OnTargetEvent(ev);
    }

    /// <summary>
    /// Registers the domain with the app-domain manager before attaching to it, and writes a load
    /// message that includes the domain's name and id.
    /// </summary>
    public void OnCreateAppDomain(CorAppDomainEventArgs e)
    {
      var appDomain = e.AppDomain;
      var id = appDomain.GetID();
      var name = appDomain.GetName();
      AppDomainsManager.GetOrCreateAppDomainInfo(appDomain);
      // Attaches the debugger to the new domain, and asserts that the call succeeds.
      appDomain.Attach().AssertSucceeded("e.AppDomain.Attach()");
      e.Continue = true;
      Session.OnDebuggerOutput(false, string.Format("Loaded application domain '{0} (id {1})'\n", name, id));
    }

    /// <summary>
    /// Removes the domain from the debugging helper and from the app-domain manager. A domain
    /// missing from the manager's map is only traced, so a repeated exit for the same domain is
    /// tolerated.
    /// </summary>
    public void OnAppDomainExit(CorAppDomainEventArgs e)
    {
      var appDomain = e.AppDomain;
      var id = appDomain.GetID();
      var name = appDomain.GetName();
      Session.DebuggingHelper.RemoveAppDomain(id);
      if (!AppDomainsManager.RemoveAppDomianInfo(appDomain))
      {
        Logger.Trace("Failed to unload app domain {0} (id {1}) because it's not found in map. Possibly already unloaded.",
          name, id);
      }

      e.Continue = true;
      Session.OnDebuggerOutput(false,
        String.Format("Unloaded application domain '{0} (id {1})'\n", name, id));
    }

    /// <summary>
    /// Only records the assembly in the app-domain manager and reports it to the output; the
    /// returned info is not used here.
    /// </summary>
    public void OnAssemblyLoad(CorAssemblyEventArgs e)
    {
      var corAssembly = e.Assembly;
      var name = corAssembly.GetName();
      Session.OnDebuggerOutput(false, "Loaded Assembly '" + name + "'\n");

      var info = AppDomainsManager.GetOrCreateAssemblyInfo(corAssembly);
      e.Continue = true;
    }

    public void OnAssemblyUnload(CorAssemblyEventArgs e)
    {
      var corAssembly = e.Assembly;
      var name = corAssembly.GetName();
      Session.OnDebuggerOutput(false, "Unloaded Module '" + name + "'\n");
      AppDomainsManager.RemoveAssemblyInfo(corAssembly);
      e.Continue = true;
    }

    /// <summary>
    /// Sets up everything the debugger needs for a new module: JIT flags, symbol reader, Just My
    /// Code status, path resolvers, Edit and Continue deltas, the client's module-loaded event and
    /// breakpoint binding. Breakpoints are bound last, after any change of reader.
    /// </summary>
    public void OnModuleLoad(CorModuleEventArgs e)
    {
      var module = e.Module;
      var appDomain = e.AppDomain;
      var domainId = appDomain.GetID();
      var domainName = appDomain.GetName();
      var moduleFullPath = FileSystemPath.TryParse(module.GetName());
      // Only in Run mode and only when the option is on. A failed SetJITCompilerFlags call is
      // traced, with a separate message for one particular HRESULT, and loading goes on.
      if (Session.Options.DebugKind == Client.DebuggerOptions.DebugKind.Run && Session.Options.DisableJitOptimizationOnModuleLoad)
      {
        var flags = CorDebugJITCompilerFlags.CORDEBUG_JIT_ENABLE_ENC;
        var hr = module.QueryInterface<ICorDebugModule2>().SetJITCompilerFlags(flags);
        if (HResultHelpers.FAILED(hr))
        {
          const int zapModuleHr = unchecked((int)0x8013131D);
          if (hr == zapModuleHr)
          {
            Logger.Trace($"Could not set CORDEBUG_JIT_DISABLE_OPTIMIZATION for the Module {moduleFullPath.QuoteIfNeeded()} because it's a ZAP module.");
          }
          else
          {
            Logger.Trace($"Unexpected error setting CORDEBUG_JIT_DISABLE_OPTIMIZATION for the Module {moduleFullPath.QuoteIfNeeded()}. " +
                         ExceptionRenderer.RenderException(HResultHelpers.GetExceptionIfFailed(hr)).Message);
          }
        }
      }

      Session.OnDebuggerOutput(false,
        $"Loading module {moduleFullPath} in application domain {domainId}:{domainName}\n");

      var readerLoaded = false;
      // Getting or creating the module info is what tries to load its symbols; a non-null Reader
      // means the symbols were found.
      var moduleInfo = AppDomainsManager.GetOrCreateModuleInfo(module);

      var reader = moduleInfo.Reader;
      if (reader != null)
      {
        Session.OnDebuggerOutput(false, $"Symbols for module {moduleFullPath.QuoteIfNeeded()} loaded\n");
        readerLoaded = true;
      }
      else
      {
        Session.OnDebuggerOutput(false, $"Pdb file for assembly {moduleFullPath.FullPath} was not found or failed to read\n");
      }

      // In Run mode a module counts as My Code exactly when its symbols were loaded here; a module
      // without symbols is treated as non-user code.
      if(Session.Options.DebugKind == Client.DebuggerOptions.DebugKind.Run)
        module.SetJustMyCode(readerLoaded);

      var metadata = moduleInfo.Metadata;
      var metadataAssembly = metadata?.MetadataAssembly;
      if (metadataAssembly != null)
      {
        var definitionDirectory = metadata.AssemblyLocation?.Parent;

        // The directory holding the assembly is added as a search location only when heuristic
        // path resolution is enabled and that directory is known.
        if (Session.Options.EnableHeuristicPathResolve && !definitionDirectory.IsNullOrEmpty())
        {
          HeuristicPathResolver.AddDirectory(definitionDirectory);
        }

        RazorPathResolverManager.CreateAndAddResolver(metadata);

        if (metadataAssembly.AssemblyName == null)
        {
          Logger.Trace($"Module {moduleFullPath} doesn't have metadata or valid assembly name");
        }
        else
        {
          string message;
          // Deltas are applied before the module-loaded event and before breakpoints are bound. A
          // failure is logged, and loading continues without stopping.
          if (!Session.EncDeltaApplier.ApplyDeltasIfNeeded(moduleInfo, out message))
          {
            Logger.Error(message);
          }

          var assemblyName = new AssemblyName(metadataAssembly.AssemblyName.FullName);
          Session.RaiseModuleLoaded(new ModuleLoadedEventArgs(assemblyName,
            metadata.AssemblyLocation.IsNullOrEmpty() ? null : metadata.AssemblyLocation.FileAccessPath,
            domainName, moduleInfo.Mvid));
          // A module loaded from memory has no file of its own, so its symbols are looked for next
          // to a matching output assembly on disk.
          if (module.IsInMemory())
          {
            // Uses the cached output assemblies when there are any; otherwise it fetches them and
            // blocks on the task's Result inside this callback, logging and going on if that
            // throws.
            var result = myOutputAssembliesProvider.CachedOutputAssembliesInfo;

            if (result == null)
            {
              using (Logger.Trace().StopwatchCookie("GetOutputAssemblies"))
              {
                try
                {
                  result = myOutputAssembliesProvider.GetOutputAssemblies().Result;
                }
                catch (Exception ex)
                {
                  Logger.Error(ex, "Failed  to get output assemblies");
                }
              }
            }

            if (result != null)
            {
              // When no output assembly matches, the location stays empty and the reader is kept.
              var outputAssembly = result.TryOutputAssemblyInfo(metadataAssembly.AssemblyName);

              var assemblyLocation = outputAssembly == null ? FileSystemPath.Empty : FileSystemPath.TryParse(outputAssembly.Location);
              // A match yields a new symbol reader built from the output assembly file, which
              // replaces the module's current reader; the reader is tied to the module's lifetime.
              if (!assemblyLocation.IsNullOrEmpty())
              {
                var metadataImport = MetadataImportHolderUtil.CreateMetadataImportHolderSafe(moduleInfo.Lifetime, module, metadata, Logger);
                moduleInfo.Reader = Session.SymbolReaderFactory.CreateManagedSymbolReaderForAssembly(moduleInfo.Lifetime, 
                  assemblyLocation, Session.SymbolsKind, metadataImport, Session.PathResolutionManager)?.Reader;
              }
            }
          }

          BreakpointsManager.BindBreakEventsForModule(module);
        }
      }

      e.Continue = true;
    }

    /// <summary>
    /// Handles symbols supplied as a stream, for example for dynamic modules. Continue is set
    /// first, so the callback resumes even when the callback type is filtered out or processing
    /// throws.
    /// </summary>
    public void OnUpdateModuleSymbols(CorUpdateModuleSymbolsEventArgs e)
    {
      e.Continue = true;
      // Only LoadModule and UpdateModuleSymbols callback types are processed; any other type
      // returns at once.
      if (e.CallbackType != ManagedCallbackType.LoadModule &&
          e.CallbackType != ManagedCallbackType.UpdateModuleSymbols)
      {
        return;
      }

      try
      {
        var symbols = e.Stream.ToByteArray();

        var moduleInfo = AppDomainsManager.GetOrCreateModuleInfo(e.Module);
        var metadata = moduleInfo.Metadata;
        if (metadata != null)
        {
          RazorPathResolverManager.CreateAndAddResolver(metadata);
        }
        var corModule = e.Module;
        var newModuleInfo = AppDomainsManager.GetOrCreateModuleInfo(corModule);

        // The reader is built from the raw bytes of the symbol stream as data symbols. Any failure
        // ends up in the catch block and is logged.
        var metadataImport = MetadataImportHolderUtil.CreateMetadataImportHolderSafe(newModuleInfo.Lifetime, corModule, metadata, Logger);
        var reader = Session.SymbolReaderFactory.CreateManagedSymbolReader(newModuleInfo.Lifetime, symbols, 
          DebugSymbolsKind.DataSymbols, metadataImport, Session.PathResolutionManager)?.Reader;
        var moduleName = corModule.GetName();
        if (reader == null)
        {
          Logger.Trace("Could not create reader for module " + moduleName);
        }
        else if (Session.Options.EnableHeuristicPathResolve)
        {
          // The document URLs from the new reader feed the heuristic path resolver, skipping null
          // URLs.
          HeuristicPathResolver.AddDocumentInfos(reader.GetDocuments()
            .SelectNotNull(x => x.Url));
        }

        // The new reader is assigned even when it is null, replacing any reader the module had
        // before. The module is then marked as My Code and its breakpoints are bound again.
        newModuleInfo.Reader = reader;
        corModule.SetJustMyCode(true);

        Logger.Trace("The reader is successfully created for module: " + moduleName);
        BreakpointsManager.BindBreakEventsForModule(corModule);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Failed to process OnUpdateModuleSymbols");
      }
    }

    /// <summary>
    /// Uses TryGet lookups rather than GetOrCreate, so an unknown domain or module is traced and
    /// skipped instead of being created only to be removed.
    /// </summary>
    public void OnModuleUnload(CorModuleEventArgs e)
    {
      var appDomain = e.AppDomain;
      var domainId = appDomain.GetID();
      var module = e.Module;
      var domainName = appDomain.GetName();
      var moduleFullPath = FileSystemPath.TryParse(module.GetName());
      var corAppDomainInfo = AppDomainsManager.TryGetAppDomainInfo(appDomain);
      if (corAppDomainInfo == null)
      {
        Logger.Trace("Failed unload module {0} for app domain {1} (id {2}) " +
                     "because app domain was not found or already unloaded\n", moduleFullPath, domainName,
          domainId);
        return;
      }

      var corModuleInfo = corAppDomainInfo.TryGetModuleInfo(e.Module);
      if (corModuleInfo == null)
      {
        Logger.Trace("Failed unload module {0} for app domain {1} (id {2}) " +
                     "because the module was not found or already unloaded\n", moduleFullPath, domainName,
          domainId);
        return;
      }

      var moduleMetadata = corModuleInfo.Metadata;
      var metadataAssembly = corModuleInfo.Metadata?.MetadataAssembly;
      if (moduleMetadata != null && metadataAssembly != null)
      {
        if(metadataAssembly.AssemblyName == null)
        {
          Logger.Trace("Module {0} doesn't have metadata or valid assembly name", moduleFullPath);
        }
        else
        {
          var assemblyName = new AssemblyName(metadataAssembly.AssemblyName.FullName);
          // The unload event reuses ModuleLoadedEventArgs with the same fields as the load event,
          // so the client can match the two by mvid and domain.
          Session.RaiseModuleUnloaded(new ModuleLoadedEventArgs(assemblyName,
            moduleMetadata.AssemblyLocation.IsNullOrEmpty() ? null : moduleMetadata.AssemblyLocation.FileAccessPath,
            domainName, corModuleInfo.Mvid));
        }
      }

      // The module info is removed last, after its metadata has been read for the unload event.
      corAppDomainInfo.RemoveModuleInfo(module);
    }

    /// <summary>
    /// Asserts that the thread id can be read and writes a start message; no thread bookkeeping
    /// happens here.
    /// </summary>
    public void OnCreateThread(CorThreadEventArgs e)
    {
      e.Thread.GetID(out var threadId).AssertSucceeded("Could not get the ID of a Thread.");

      Session.OnDebuggerOutput(false, $"Started Thread {threadId}\n");
      e.Continue = true;
    }

    public void OnThreadExit(CorThreadEventArgs e)
    {
      e.Thread.GetID(out var threadId).AssertSucceeded("Could not get the ID of a Thread.");

      Session.OnDebuggerOutput(false, $"Exited Thread {threadId}\n");
    }

    /// <summary>
    /// Continue is set first so every path, early returns and exceptions included, resumes the
    /// callback. The signal fires only when the notification object exists and the session is
    /// stopped while an evaluation is in progress. That lets the evaluation code react to a
    /// cross-thread dependency.
    /// </summary>
    public void OnCustomNotification(CorCustomNotificationEventArg e)
    {
      e.Continue = true;
      try
      {
        var value = e.Thread.GetCurrentCustomDebuggerNotification();
        if (value == null)
        {
          return;
        }

        if (Session.IsRunning || !Session.IsEvaluating)
        {
          return;
        }

        Session.CrossThreadDependencyNotified.Fire(e.Thread);
      }
      catch (Exception ex)
      {
        Logger.Error("Failed to process CustomDebuggerNotification event", ex);
      }
    }

    /// <summary>
    /// The HRESULT is turned into a full message and written to the output with the error flag set.
    /// </summary>
    public void OnDebuggerError(CorDebuggerErrorEventArgs e)
    {
      var message = HResultHelpers.GetFullMessageForHr((HResults)e.HResult);
      Session.OnDebuggerOutput(true, "Debugger Error: " + message + "\n");
    }

    public void OnNameChange(CorThreadEventArgs e)
    {
    }

    /// <summary>
    /// Increments the debuggee timestamp before notifying the sinks. Each sink's OnComplete is
    /// called in turn; an exception from one sink is logged and does not keep later sinks from
    /// being called.
    /// </summary>
    public void OnEvalComplete(CorEvalEventArgs e)
    {
      Session.IncrementDebuggeeTimestamp();

      foreach (var sink in Session.GetSinks())
      {
        try
        {
          sink.OnComplete.Invoke(this, e);
        }
        catch (Exception ex)
        {
          Logger.Error(ex);
        }
      }

      // Don't need to continue because we are under lock
      e.Continue = false;
    }

    /// <summary>
    /// Same order as OnEvalComplete, but calls each sink's OnException; the Continue flag is not
    /// changed here.
    /// </summary>
    public void OnEvalException(CorEvalEventArgs e)
    {
      Session.IncrementDebuggeeTimestamp();

      var sinks = Session.GetSinks();
      foreach (var sink in sinks)
      {
        try
        {
          sink.OnException.Invoke(this, e);
        }
        catch (Exception ex)
        {
          Logger.Error(ex);
        }
      }
    }
    
    /// <summary>
    /// Forwards the level, switch name and message to the session as debug output of the target,
    /// then resumes.
    /// </summary>
    public void OnLogMessage(CorLogMessageEventArgs e)
    {
      Session.OnTargetDebug(e.Level, e.LogSwitchName, e.Message);
      e.Continue = true;
    }

    /// <summary>
    /// A class load can add to a module's metadata, so any cached metadata is thrown away and read
    /// again when next needed. A module that is not tracked is ignored.
    /// </summary>
    public void OnClassLoad(CorClassEventArgs args)
    {
      var module = args.Class.GetModule();
      var name = module.GetName();

      Logger.Trace("Class load event received for module " + name + ". Resetting it's metadata.");
      var moduleInfo = AppDomainsManager.TryGetModuleInfo(module);
      moduleInfo?.InvalidateModuleMetadata();
    }

    /// <summary>
    /// Decides whether an exception event should stop the target. Exceptions raised while an
    /// evaluation holds the lock are always resumed. Otherwise only catch-handler-found and
    /// unhandled events can produce a stop; first-chance events never do here.
    /// </summary>
    public void OnException2(CorException2EventArgs e)
    {
      Logger.Trace($"OnException2, event type = {e.EventType}");

      if (Session.IsEvaluatingUnderLock())
      {
        Logger.Trace("Exception happens on evalution under lock, continue.");
        e.Continue = true;
        return;
      }

      TargetEventArgs targetEventArgs = null;

      // e.Frame is the frame that owns the event, which for catch-handler-found is where the
      // handler lives. topFrame is the innermost frame of the stack, and it decides whether the
      // exception counts as thrown in user code.
      var currentFrame = e.Frame;
      var topFrame = e.Frame.GetTopFrame();

      var topFrameIsUserCode = ExternalCodeInfoProvider.GetFrameInfo(topFrame) != ExternalCodeInfo.ExternalCode;

      Logger.Trace($"Exception occurs in user code = {topFrameIsUserCode}");

      switch (e.EventType)
      {
        case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_CATCH_HANDLER_FOUND:
          var handledInMyCode = ExternalCodeInfoProvider.GetFrameInfo(currentFrame) != ExternalCodeInfo.ExternalCode;
          var catchpoint = Session.GetCatchpoint(e);

          Logger.Trace($"Exception handled is in user code = {handledInMyCode}");
          Logger.Trace($"Catchpoint for exception = {catchpoint}");

          // User-unhandled case: the handler is outside user code, the option is on, and a user
          // frame lies between the handler frame and the top. It breaks unless an enabled
          // catchpoint that is not JustMyCode passes VerifyBreakActionOnHit. For example, with no
          // catchpoint it breaks, and the second argument is true.
          if (!handledInMyCode && Session.Options.BreakOnUserUnhandledExceptions && HasUserCodeFrameHigher(e.Frame))
          {
            Logger.Trace("Exception is not in user code, break on user-unhandled exceptions is enabled, call stack contains user code.");
            if (catchpoint == null || !catchpoint.Enabled || catchpoint.JustMyCode ||
                !catchpoint.VerifyBreakActionOnHit())
            {
              if (catchpoint == null)
              {
                Logger.Trace("Don't have catchpoint with custom rules, break.");
              }
              else
              {
                Logger.Trace($"{catchpoint}: Enabled = {catchpoint.Enabled}, JustMyCode = {catchpoint.JustMyCode}, break.");
              }

              targetEventArgs =
                new ExceptionTargetEventArgs(TargetEventType.ExceptionThrown, true, topFrameIsUserCode);
            }
          }
          else if (catchpoint == null || catchpoint.VerifyBreakActionOnHit() || !catchpoint.Enabled)
          {
            Logger.Trace("Catchpoint is null, disabled or doesn't have break condition fulfilled, continue.");
            break;
          }
          else if (catchpoint.JustMyCode && !topFrameIsUserCode)
          {
            Logger.Trace("Catchpoint is only for my code, exception frame is outside my code, continue.");
            break;
          }
          else
          {
            // The second argument is true exactly when the handler is outside user code.
            targetEventArgs = new ExceptionTargetEventArgs(TargetEventType.ExceptionThrown, !handledInMyCode,
              topFrameIsUserCode);
          }

          break;
        // Unhandled exceptions stop the target only when the session option asks for it; otherwise
        // targetEventArgs stays null and execution goes on.
        case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_UNHANDLED:
          if (Session.Options.BreakOnUnhandledExceptions)
          {
            targetEventArgs =
              new ExceptionTargetEventArgs(TargetEventType.UnhandledException, false, topFrameIsUserCode);
          }

          Logger.Trace($"Break on unhandled exceptions is {Session.Options.BreakOnUnhandledExceptions}.");
          break;
        case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_FIRST_CHANCE:
        case CorDebugExceptionCallbackType.DEBUG_EXCEPTION_USER_FIRST_CHANCE:
          break;
      }

      if (targetEventArgs == null)
      {
        Logger.Trace("Decided to continue execution.");
        return;
      }

      // Stop sequence: reset the timestamp, handles and threads, keep the process stopped, cancel
      // all active steppers and make the throwing thread active before the client is told.
      Session.ResetTimeStampHandlesAndThreads();
      e.Continue = false; //We explicitly fire event below.
      Stepper.DeactivateAll();
      ThreadsManager.SetActiveThread(e.Thread);
      targetEventArgs.Process = Session.GetProcessInfo();
      targetEventArgs.Thread = ThreadsManager.GetThread(e.Thread);
      Session.OnTargetEvent(targetEventArgs);
    }

    /// <summary>
    /// Walks from the given frame through its callees toward the top of the stack and returns true
    /// at the first frame that is not external code. The given frame itself is checked first. For
    /// example, a chain of external handler, external frame and then user frame returns true at the
    /// third frame.
    /// </summary>
    [ContractAnnotation("frame:null => false")]
    public bool HasUserCodeFrameHigher([CanBeNull] ICorDebugFrame frame)
    {
      for (var currentFrame = frame; currentFrame != null; currentFrame = currentFrame.GetCalleeSafe())
      {
        var frameInfo = ExternalCodeInfoProvider.GetFrameInfo(currentFrame);
        if (frameInfo != ExternalCodeInfo.ExternalCode)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Keeps the process stopped and queues the decision on the helper thread, so the callback
    /// returns at once. The queued task resumes the process itself or reports a stop. While an
    /// evaluation holds the lock, breakpoints are resumed without being processed.
    /// </summary>
    public void OnBreakpoint(CorBreakpointEventArgs e)
    {
      if (Session.IsEvaluatingUnderLock())
      {
        e.Continue = true;
        return;
      }

      e.Continue = false;

      void QueuedTask()
      {
        Logger.Trace($"Breakpoint is triggered on thread {e.Thread.GetThreadId()}");
        Session.ResetTimeStampHandlesAndThreads();

        var process = e.Thread.GetProcess();

        foreach (var earlyBreakpointHandler in EarlyBreakpointHandlers)
        {
          if (earlyBreakpointHandler.TryHandleBreakpoint(e.Thread, e.Breakpoint))
          {
            Logger.Trace($"Breakpoint is handled by {earlyBreakpointHandler}, continue.");
            return;
          }
        }

        // When the process still has callbacks queued for this thread, every thread is resumed
        // with the session timestamp instead of reporting this hit; the regular handlers and the
        // binding lookup are skipped.
        if (process.HasQueuedCallbacks(e.Thread))
        {
          process.ContinueAllThreadsWithTimeStamp(Session);
          return;
        }

        foreach (var breakpointHandler in BreakpointHandlers)
        {
          if (breakpointHandler.TryHandleBreakpoint(e.Thread, e.Breakpoint))
          {
            Logger.Trace($"Breakpoint is handled by {breakpointHandler}, continue.");
            return;
          }
        }

        var binding = BreakpointsManager.GetBreakpoint(e.Breakpoint);

        // A breakpoint with no binding, or one whose conditions say to go on, resumes all threads.
        // If ShouldContinueOnBreakpoint throws, the error is logged and the code goes on to stop
        // at the breakpoint.
        try
        {
          if (binding == null || BreakpointsManager.ShouldContinueOnBreakpoint(e.Thread, e.Breakpoint))
          {
            process.ContinueAllThreads();
            return;
          }
        }
        catch (Exception exception)
        {
          Logger.Error(exception, "ShouldContinueOnBreakpoint() has thrown an exception");
        }

        // Before the hit is reported, active steppers are cancelled and the hit thread becomes the
        // active thread; the event carries the binding as its BreakEvent.
        Stepper.DeactivateAll();
        ThreadsManager.SetActiveThread(e.Thread);

        var args = new TargetEventArgs(binding == null ? TargetEventType.TargetStopped : TargetEventType.TargetHitBreakpoint)
        {
          Process = Session.GetProcessInfo(),
          Thread = ThreadsManager.GetThread(e.Thread),
          BreakEvent = binding
        };

        Session.OnTargetEvent(args);
      }

      Session.HelperThreadExecutor.Queue(QueuedTask);
    }

    /// <summary>
    /// Like OnBreakpoint, the process stays stopped and the work runs on the helper thread. The
    /// stepper gets the first say, using a state built from the session, thread, stepper and step
    /// reason. Only when it does not handle the step is StepFinished reported for that thread.
    /// </summary>
    public void OnStepComplete(CorStepCompleteEventArgs e)
    {
      if (Session.IsEvaluatingUnderLock())
      {
        e.Continue = true;
        return;
      }

      e.Continue = false;

      Session.HelperThreadExecutor.Queue(() =>
      {
        var thread = e.Thread;

        var state = CorAfterStepState.CreateState(Session, thread, e.Stepper, e.StepReason);

        var handled = Stepper.HandleStepComplete(thread, state);

        if (handled)
          return;

        Session.ResetTimeStampHandlesAndThreads();
        ThreadsManager.SetActiveThread(thread);

        var args = new TargetEventArgs(TargetEventType.StepFinished)
        {
          Process = Session.GetProcessInfo(),
          Thread = ThreadsManager.GetThread(thread)
        };

        Session.OnTargetEvent(args);
      });
    }

    /// <summary>
    /// Handles an explicit break request synchronously on the callback thread, unlike breakpoints
    /// and steps. The process stays stopped, the breaking thread becomes active, and
    /// TargetInterrupted is reported.
    /// </summary>
    public void OnBreak(CorThreadEventArgs e)
    {
      if (Session.IsEvaluatingUnderLock())
      {
        e.Continue = true;
        return;
      }

      Session.ResetTimeStampHandlesAndThreads();

      e.Continue = false;
      ThreadsManager.SetActiveThread(e.Thread);
      var args = new TargetEventArgs(TargetEventType.TargetInterrupted)
      {
        Process = Session.GetProcessInfo(),
        Thread = ThreadsManager.GetThread(e.Thread),
      };
      Session.OnTargetEvent(args);
    }
  }
}
