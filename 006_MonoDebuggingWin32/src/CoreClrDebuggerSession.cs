/*
 * Launches, attaches to, or opens a dump of a .NET Core debuggee through the runtime's dbgshim
 * library. The launch and attach paths first settle DebugFiles, because LoadDbgShim needs the
 * dbgshim path it holds. Each path ends by handing the ICorDebug or the process to the base
 * session with SetICorDebug or SetICorDebugProcess. Attaching asks dbgshim for the runtime already
 * loaded in the process, launching attaches from the runtime startup callback, and dumps go
 * through a virtual process. Every DbgShimInterop made here is bound to the session Lifetime.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Debugger.Common;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.Pinvoke;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Lifetimes;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Win32.ClrDebugging;
using Mono.Debugging.Win32.CorDebugThreadTools;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.StartInfos;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// A .NET Core session: the runtime's debugging shim (dbgshim) launches or finds the runtime, and its
  /// debugging services give the ICorDebug.
  /// </summary>
  public abstract class CoreClrDebuggerSession : CorDebuggerSession
  {
    protected CoreClrDebuggerSession(
      Lifetime lifetime,
      [NotNull] ILogger logger,
      [NotNull] IExpressionRangeProvider expressionRangeProvider,
      [NotNull] ISourceHashCheckerProvider hashCheckerProvider,
      [NotNull] IRazorFilePathResolverManager razorPathResolverManager,
      [NotNull] IStackWalkerFactory stackWalkerFactory)
      : base(lifetime, logger, expressionRangeProvider, hashCheckerProvider, razorPathResolverManager, stackWalkerFactory)
    {
    }

    /// <summary>
    /// Where the dbgshim of the debuggee's runtime lies, when the start info gives it.
    /// </summary>
    [CanBeNull] protected CoreClrDebugFiles DebugFiles { get; set; }

    /// <summary>
    /// Injected after construction and may be absent; LocateDebugFiles then finds nothing, and
    /// attaching needs DebugFiles to be set beforehand.
    /// </summary>
    [Injected] public ICoreClrBinariesLocator BinariesLocator { get; set; }

    protected override void OnAttachToProcess(ProcessInfo processInfo)
    {
      // A ProcessInfo without an id cannot be attached, so it fails here before dbgshim is loaded.
      if (processInfo.Id == null)
        throw new ArgumentException("Process id cannot be null");
      AttachToProcess((uint) processInfo.Id.Value);
    }

    protected override void OnAttachToProcess(long processId) => AttachToProcess((uint) processId);

    /// <summary>
    /// Finds the runtime loaded into the process through dbgshim and attaches the ICorDebug of its version.
    /// </summary>
    protected virtual void AttachToProcess(uint procId)
    {
      AssertMTA();
      // DebugFiles that are already set win; only when they are unset is the runtime folder of the
      // process looked up.
      DebugFiles = DebugFiles ?? LocateDebugFiles(procId);
      var dbgShim = LoadDbgShim();
      // EnumerateCLRs gives parallel native arrays of runtime handles and module paths with their
      // count; they must be released with CloseCLREnumeration.
      dbgShim.EnumerateCLRs(procId, out var handles, out var modulePaths, out var count).AssertSucceeded("dbgshim.EnumerateCLRs()");
      string modulePath;
      try
      {
        // Throwing inside the try still reaches the finally, so the enumeration is closed on the
        // no-runtime path too.
        if (count == 0)
          throw new DebuggerStartupException($"Process {procId} doesn't have a loaded .NET Core runtime", false);
        // modulePaths points at an array of string pointers; reading the first pointer and then
        // the UTF-16 string it points at gives the path of the first runtime listed, the only one
        // used.
        modulePath = Marshal.PtrToStringUni(Marshal.ReadIntPtr(modulePaths));
      }
      finally
      {
        dbgShim.CloseCLREnumeration(handles, modulePaths, count);
      }

      // The version string is written into a buffer of 256 chars, whose capacity is passed as the
      // size limit.
      var version = new StringBuilder(256);
      dbgShim.CreateVersionStringFromModule(procId, modulePath, version, (uint) version.Capacity, out _)
        .AssertSucceeded("dbgshim.CreateVersionStringFromModule()");
      // The version string selects the matching debugging services, whose ICorDebug the session
      // then takes ownership of.
      dbgShim.CreateDebuggingInterfaceFromVersion(version.ToString(), out var corDebug)
        .AssertSucceeded("dbgshim.CreateDebuggingInterfaceFromVersion()");
      SetICorDebug(new ICorDebug(corDebug).TakeOwning());
      // Here and in the startup callback, the interface is stored first and the process id
      // attached second.
      CorDebugAttachPid(procId);
    }

    /// <summary>
    /// Starts the program suspended, waits for its runtime to start and attaches to it; then lets it run.
    /// </summary>
    protected override void OnRun(DebuggerStartInfo startInfo)
    {
      AssertMTA();
      // A .NET Core start info replaces DebugFiles; any other start info keeps what was set
      // before.
      DebugFiles = (startInfo as CoreClrDebuggerStartInfo)?.CoreClrDebugFiles ?? DebugFiles;
      var dbgShim = LoadDbgShim();
      // The command is quoted when needed and followed by a space and the arguments; empty
      // arguments add nothing to the command line.
      var commandLine = startInfo.Command.QuoteIfNeeded() + (string.IsNullOrEmpty(startInfo.Arguments) ? "" : " " + startInfo.Arguments);
      var workingDirectory = DebuggerStartInfoUtil.PrepareWorkingDirectory(startInfo);
      // The process comes back with a resume handle and has not run yet, which leaves time to
      // register for runtime startup.
      dbgShim.CreateProcessForLaunch(commandLine, true, IntPtr.Zero, workingDirectory.FullPath, out var processId, out var resumeHandle)
        .AssertSucceeded("dbgshim.CreateProcessForLaunch()");

      var started = new System.Threading.ManualResetEventSlim(false);
      var startupHr = 0;
      // The callback records the HRESULT, stores and attaches the ICorDebug only on success, and
      // always signals the event, so the waiting thread wakes even when startup fails.
      RuntimeStartupCallback callback = (corDebug, parameter, hr) =>
      {
        startupHr = hr;
        if (hr >= 0)
        {
          SetICorDebug(new ICorDebug(corDebug).TakeOwning());
          CorDebugAttachPid(processId);
        }
        started.Set();
      };
      // Registration happens before ResumeProcess, so the runtime cannot start before the callback
      // is in place.
      dbgShim.RegisterForRuntimeStartup(processId, callback, IntPtr.Zero, out var unregisterToken)
        .AssertSucceeded("dbgshim.RegisterForRuntimeStartup()");
      try
      {
        dbgShim.ResumeProcess(resumeHandle).AssertSucceeded("dbgshim.ResumeProcess()");
        // Blocks until the callback has signalled; startupHr is read only after that, so it holds
        // the callback's result.
        started.Wait();
        startupHr.AssertSucceeded("Runtime startup");
      }
      finally
      {
        // Unregistering and closing the resume handle happen whether startup succeeded or threw.
        dbgShim.UnregisterForRuntimeStartup(unregisterToken);
        dbgShim.CloseResumeHandle(resumeHandle);
        // The delegate is handed to native code; KeepAlive stops it from being collected until
        // after it has been unregistered.
        GC.KeepAlive(callback);
      }
    }

    /// <summary>
    /// Opens the dump through the debugging services of the runtime version found in it, as dbgshim's folder holds them.
    /// </summary>
    public override void OnDebugDump(DebugDumpStartInfo startInfo)
    {
      var dumpStartInfo = startInfo as CoreClrDebugDumpStartInfo
                          ?? throw new DebuggerStartupException("A .NET Core dump needs the runtime's debug files", false);
      var reader = dumpStartInfo.DataReader;
      // The reader is closed when the session Lifetime ends; the action is registered before the
      // try, so a failed open still closes it then.
      Lifetime.AddAction(reader.Close);
      try
      {
        // Dumps use the dbgshim named by the start info's own debug files, not LoadDbgShim, so the
        // session's DebugFiles play no part here.
        var dbgShim = new DbgShimInterop(Lifetime, dumpStartInfo.DebugFiles.DbgShimLibrary);
        var clrDebugging = new ClrDebugging.ClrDebugging(new CoreClrDebuggingFactory(dbgShim));
        // The runtime enumerator is built for the runtime version recorded in the dump's ClrInfo.
        var enumerator = dumpStartInfo.DebugFiles.CreateSimpleRuntimeEnumerator(dumpStartInfo.ClrInfo.Version);
        var process = clrDebugging.OpenVirtualProcess(reader, dumpStartInfo.ClrInfo, enumerator, Lifetime);
        // The process is stored in the session before InitDumpDebugSession, which receives this
        // session.
        SetICorDebugProcess(process);
        process.InitDumpDebugSession(this, dumpStartInfo.Symbols);
      }
      catch (Exception e)
      {
        // Any failure is logged and rethrown as a startup exception that keeps the original as its
        // inner exception.
        Logger.Error(e, "Failed to process dump file");
        throw new DebuggerStartupException(e.Message, e, false);
      }
    }

    /// <summary>
    /// The dbgshim beside the runtime the process loaded; null when the runtime's folder is not found.
    /// </summary>
    [CanBeNull]
    private CoreClrDebugFiles LocateDebugFiles(uint processId)
    {
      // A missing BinariesLocator gives a null directory, and a null or empty directory gives null
      // debug files, which LoadDbgShim then reports as unknown.
      var runtimeDirectory = BinariesLocator?.GetCoreClrBinariesDirectoryForProcess((int) processId);
      if (runtimeDirectory.IsNullOrEmpty()) return null;
      // The file name follows the platform the debugger itself runs on: dbgshim.dll on Windows,
      // libdbgshim.dylib on macOS, libdbgshim.so otherwise.
      var fileName = PlatformUtil.RuntimePlatform == PlatformUtil.Platform.Windows ? "dbgshim.dll"
        : PlatformUtil.RuntimePlatform == PlatformUtil.Platform.MacOsX ? "libdbgshim.dylib" : "libdbgshim.so";
      return new CoreClrDebugFiles(runtimeDirectory.Combine(fileName));
    }

    [NotNull]
    private DbgShimInterop LoadDbgShim()
    {
      // Each call loads a new DbgShimInterop bound to the session Lifetime; with no known path,
      // startup fails with a message rather than a null reference.
      var dbgShimLibrary = DebugFiles?.DbgShimLibrary
                           ?? throw new DebuggerStartupException("The location of the .NET Core debugging shim (dbgshim) is not known", false);
      return new DbgShimInterop(Lifetime, dbgShimLibrary);
    }
  }

  /// <summary>
  /// The session of a plain .NET Core program: launched, or attached to, through dbgshim.
  /// </summary>
  [DebuggerSessionComponent(typeof(GenericCoreClrDebuggerType))]
  public class GenericCoreClrDebuggerSession : CoreClrDebuggerSession
  {
    public GenericCoreClrDebuggerSession(
      Lifetime lifetime,
      [NotNull] ILogger logger,
      [NotNull] IExpressionRangeProvider expressionRangeProvider,
      [NotNull] ISourceHashCheckerProvider hashCheckerProvider,
      [NotNull] IRazorFilePathResolverManager razorPathResolverManager,
      [NotNull] IStackWalkerFactory stackWalkerFactory)
      : base(lifetime, logger, expressionRangeProvider, hashCheckerProvider, razorPathResolverManager, stackWalkerFactory)
    {
    }
  }
}
