/*
 * Opens a virtual CorDebug process for a runtime found at a module base address, using an
 * ICLRDebugging object made by the injected factory. The data target supplies access to the
 * target, and the library provider loads the debugging libraries the runtime asks for; the HRESULT
 * is asserted with the message shown.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using JetBrains.Util.Interop;

namespace Mono.Debugging.Win32.ClrDebugging
{
  public class ClrDebugging
  {
    private readonly IClrDebuggingFactory myClrDebuggingFactory;

    public ClrDebugging(IClrDebuggingFactory clrDebuggingFactory)
    {
      myClrDebuggingFactory = clrDebuggingFactory;
    }

    public unsafe ICorDebugProcess OpenVirtualProcess(
      ulong moduleBaseAddress,
      ICorDebugDataTarget pDataTarget,
      ICLRDebuggingLibraryProvider pLibraryProvider)
    {
      ICLRDebugging clrDebugging = myClrDebuggingFactory.CreateClrDebugging();

      // Passed as the highest debugger version this code declares support for: 4.6, with revision
      // and build both 32767.
      var iid = new CLR_DEBUGGING_VERSION
      {
        Major = 4,
        Minor = 6,
        Revision = 32767,
        Build = 32767
      };

      // Receives the version of the runtime that was found; ICLRDebugging requires StructVersion
      // to be 0 on input.
      var flags = new CLR_DEBUGGING_VERSION
      {
        StructVersion = 0
      };

      var riid = typeof(ICorDebugProcess).GUID;
      HResultsEx.AssertSucceeded(
        clrDebugging.OpenVirtualProcess(
          moduleBaseAddress,
          pDataTarget,
          pLibraryProvider,
          ref iid,
          ref riid,
          out var phProcess,
          ref flags,
          out var pdwFlags), "Could not Open Virtual Process");

      // Wraps the raw process pointer that OpenVirtualProcess returned in phProcess.
      return new ICorDebugProcess(phProcess);
    }
  }
}
