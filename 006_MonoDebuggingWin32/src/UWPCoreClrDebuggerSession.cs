/*
 * Attaches a CoreCLR debugger to a running UWP process. OnAttachToProcess first resumes a thread
 * when the process info carries its id, then attaches by process id. AttachToProcess finds
 * coreclr.dll in the target and loads mscordbi.dll from the same folder. It then creates an
 * ICorDebug object through that library and hands it to the session. Only after that does it
 * attach to the pid.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.Pinvoke;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Win32.CorDebugThreadTools;
using Mono.Debugging.Win32.RazorPathResolution;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof (UWPCoreClrDebuggerType))]
  public class UWPCoreClrDebuggerSession : CoreClrDebuggerSession
  {
    public UWPCoreClrDebuggerSession(
      Lifetime lifetime,
      [NotNull] ILogger logger,
      ITypeDebugInfoProvider typeDebugInfoProvider,
      Debugger.Common.IExpressionRangeProvider expressionRangeProvider,
      ISourceHashCheckerProvider hashCheckerProvider,
      IRazorFilePathResolverManager razorPathResolverManager,
      IStackWalkerFactory stackWalkerFactory)
      : base(lifetime, logger, expressionRangeProvider, hashCheckerProvider, razorPathResolverManager, stackWalkerFactory)
    {
    }

    protected override void OnAttachToProcess(ProcessInfo processInfo)
    {
      // Only a ThreadResumableProcessInfo that has a ThreadId resumes a thread. Any other process
      // info attaches directly.
      if (processInfo is ThreadResumableProcessInfo threadResumableProcessInfo && threadResumableProcessInfo.ThreadId.HasValue)
        ProcessUtil.ResumeThread((uint) threadResumableProcessInfo.ThreadId.Value);
      this.AttachToProcess((uint) processInfo.Id.Value);
    }

    protected override unsafe void AttachToProcess(uint procId)
    {
      CorDebuggerSession.AssertMTA();
      FileSystemPath processPath;
      void* coreClrModule;
      // Attaching fails with DebuggerStartupException when the target process has no coreclr.dll
      // module.
      if (!CoreClrProcessUtil.TryLocateCoreClrModule((int) procId, out processPath, out coreClrModule))
        throw new DebuggerStartupException(string.Format("Could not locate module 'coreclr.dll' in process {0}", procId), false);
      FileSystemPath coreClrFolder = processPath.Parent;
      // The debugging library is loaded from the folder that holds coreclr.dll, next to the
      // runtime being debugged.
      FileSystemPath mscordbiPath = coreClrFolder / "mscordbi.dll";
      MscordbiInterop mscordbiInterop = new MscordbiInterop(this.Lifetime, mscordbiPath);
      void* corDebugPointer;
      // The constant 4 is passed as is, together with the pid and the coreclr module handle. A
      // failing HRESULT aborts through AssertSucceeded.
      HResultsEx.AssertSucceeded(mscordbiInterop.CoreCLRCreateCordbObject.Invoke(4U, procId, coreClrModule, &corDebugPointer), "mscordbiInterop.CreateCordbObject(4, &pCorDebug)");
      // The raw pointer is wrapped, taken into ownership and set on the session before
      // CorDebugAttachPid is called.
      this.SetICorDebug(new ICorDebug((IntPtr) corDebugPointer).TakeOwning<ICorDebug>());
      this.CorDebugAttachPid(procId);
    }
  }
}
