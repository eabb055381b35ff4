/*
 * Starts, attaches to, or opens a dump of a desktop CLR process through ICorDebug. Launch and
 * attach both choose a runtime version, create ICorDebug for it and register it with SetICorDebug
 * before creating or attaching the process. The dump path instead opens a virtual process through
 * ClrDebugging and registers it with SetICorDebugProcess.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Autofac;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Debugger.CorApi.ComInterop;
using Debugger.Common;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Microsoft.Diagnostics.Runtime;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Win32.ClrDebugging;
using Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof (DesktopClrDebuggerType))]
  public class DesktopClrDebuggerSession : CorDebuggerSession
  {
    public DesktopClrDebuggerSession([NotNull] Lifetime lifetime,
      [NotNull] ILogger logger,
      [NotNull] ITypeDebugInfoProvider typeDebugInfoProvider,
      [NotNull] IExpressionRangeProvider expressionRangeProvider,
      ISourceHashCheckerProvider hashCheckerProvider,
      IRazorFilePathResolverManager razorPathResolverManager,
      Mono.Debugging.Win32.CorDebugThreadTools.IStackWalkerFactory stackWalkerFactory,
      CorDebuggingHelper debuggingHelper) :
      base(lifetime,logger,expressionRangeProvider,hashCheckerProvider,razorPathResolverManager,stackWalkerFactory)
    {
    }

    /// <summary>
    /// Fails fast on a null start info, then validates the executable path before any debugger
    /// object is created.
    /// </summary>
    protected override void OnRun(DebuggerStartInfo startInfo)
    {
      if (startInfo == null)
        throw new ArgumentNullException("startInfo");

      AssertMTA();
      var environmentVariables = startInfo.EnvironmentVariables;
      // The variable is added only when the option is on and the caller has not already set it, so
      // an explicit value from the caller wins.
      if (Options.DisableDebugHeap && !environmentVariables.ContainsKey(NoDebugHeapEnv))
        environmentVariables[NoDebugHeapEnv] = "1";
      FileSystemPath executable;
      try
      {
        // Parsing and both assertions share one catch. Any failure surfaces as a DebuggerException
        // that quotes the command and keeps the original exception as inner.
        executable = FileSystemPath.Parse(startInfo.Command, FileSystemPathInternStrategy.INTERN);
        executable.AssertIsAbsolute();
        executable.AssertIsOSCompatible();
      }
      catch (Exception e)
      {
        throw new DebuggerException("The path to the executable which should be run for debug," +
                                    " {0}, is not a valid file system path.".FormatWith(
                                      startInfo.Command.QuoteIfNeeded()), e);
      }

      string debuggerVersionFromFile;
      try
      {
        debuggerVersionFromFile = CorDebugFactory.GetDebuggerVersionFromFile(executable);
      }
      catch(Exception e)
      {
        Logger.Warn($"Could not get Debugger Version from the executable file {executable.QuoteIfNeeded()}. {ExceptionRenderer.RenderException(e).Message}");
        // If the version cannot be read from the file, the last installed runtime version in
        // sorted order is used. With no installed runtimes this is null, and the check below
        // throws.
        debuggerVersionFromFile = CorDebugFactory.GetInstalledRuntimeVersions().OrderBy().LastOrDefault();
      }

      if(debuggerVersionFromFile == null)
        throw new DebuggerException("Could not choose the CLR version for running the debugger.");

      ICorDebug iCorDebug = CorDebugFactory.CreateFromDebuggeeVersion(debuggerVersionFromFile);
      // ICorDebug is registered before process creation, and the same instance is handed to
      // CorDebugCreateProcess.
      SetICorDebug(iCorDebug);

      try
      {
        
        // Null arguments become an empty string before being appended as a switch.
        ICorDebugProcess iCorDebugProcess = CorDebugProcessFactory.CorDebugCreateProcess(Lifetime, Logger,
          iCorDebug,
          executable, new CommandLineBuilderJet().AppendSwitch(startInfo.Arguments ?? ""),
          startInfo.PrepareWorkingDirectory(),
          OnRun_SelectOutputRedirection(startInfo),
          environmentVariables);
        SetICorDebugProcess(iCorDebugProcess);
      }
      catch (COMException ex)
      {
        // Every COMException becomes a DebuggerStartupException. Its flag argument is true only
        // for the one HRESULT tested here.
        throw new DebuggerStartupException(ex.Message, ex, ex.HResult == unchecked((int)0x800702E4));
      }
    }

    protected override void OnAttachToProcess(long processId)
    {
      OnAttachToProcess(processId, null);
    }

    public override void OnDebugDump(DebugDumpStartInfo startInfo)
    {
      IDataReader managedDataReader = startInfo.DataReader;
      // The data reader is closed when the session lifetime ends. It is registered before the try,
      // so it is closed even if opening the dump fails.
      Lifetime.AddAction(managedDataReader.Close);
      try
      {
        var clrDebugging = new ClrDebugging.ClrDebugging(new DesktopClrDebuggingFactory());
        var debuggeeProcess = clrDebugging.OpenVirtualProcess(managedDataReader, startInfo.ClrInfo, new DesktopRuntimeEnumerator(), Lifetime);
        SetICorDebugProcess(debuggeeProcess);
        debuggeeProcess.InitDumpDebugSession(this, startInfo.Symbols);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Failed to process dump file");
        // Any failure is logged and rethrown as a startup exception whose flag is false.
        throw new DebuggerStartupException(e.Message, e, false);
      }
    }

    protected override void OnAttachToProcess(ProcessInfo processInfo)
    {
      if (processInfo.Id == null)
      {
        throw new ArgumentException("Process id cannot");
      }

      // A runtime version is passed only when the process info is a ClrProcessInfo; otherwise null
      // lets the overload below pick one.
      OnAttachToProcess(processInfo.Id.Value, (processInfo as ClrProcessInfo)?.Runtime);
    }


    protected void OnAttachToProcess(long procId,[CanBeNull] string predefinedRuntimeVersion)
    {
      AssertMTA();
      // Only the versions actually loaded in the target process are considered. The out flag is
      // discarded.
      var installedRuntimeVersions = CorDebugFactory.GetProcessLoadedRuntimeVersions((uint) procId, out bool _);

      if (!installedRuntimeVersions.Any())
      {
        throw new DebuggerStartupException($"Process {procId} doesn't have loaded .NET runtimes", false);
      }

      // A requested version is honoured only if the process has loaded it. For example, with
      // loaded versions [A, B], a request for C or null falls back to B, the last entry.
      if (predefinedRuntimeVersion == null || !installedRuntimeVersions.Contains(predefinedRuntimeVersion))
        predefinedRuntimeVersion = installedRuntimeVersions.Last();

      
      SetICorDebug(CorDebugFactory.CreateFromDebuggeeVersion(predefinedRuntimeVersion));
      CorDebugAttachPid((uint)procId);
    }
  }
}
