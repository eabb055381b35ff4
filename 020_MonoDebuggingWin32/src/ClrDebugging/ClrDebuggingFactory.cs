/*
 * Creates ICLRDebugging objects through a CLRCreateInstance entry point that each subclass
 * supplies. The base class passes the class id and the ICLRDebugging interface GUID, asserts the
 * HRESULT and wraps the returned pointer. The CoreCLR variant reaches the entry point through the
 * dbgshim interop object. The desktop variant calls the export in mscoree.
 */
using System;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.Pinvoke;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using JetBrains.Util.Interop;

namespace Mono.Debugging.Win32.ClrDebugging
{
  public abstract class ClrDebuggingFactory : IClrDebuggingFactory
  {
    public unsafe ICLRDebugging CreateClrDebugging()
    {
      void* ptr = null;
      // Class id of the debugging object requested from CLRCreateInstance.
      Guid clrDebuggingClsid =
         new Guid("BACC578D-FBDD-48a4-969F-02D932B74634");
      Guid iCorDebugProcessGuid = typeof(ICLRDebugging).GUID;
      // The GUIDs are locals, so their addresses stay valid for the call; on failure the HRESULT
      // is asserted with the message shown.
      HResultsEx.AssertSucceeded(CLRCreateInstance(&clrDebuggingClsid, &iCorDebugProcessGuid, &ptr), "Failed to create the CLR Meta Host instance.");

      // The wrapper takes over the reference returned in ptr.
      return new ICLRDebugging((IntPtr)ptr).TakeOwning();
    }

    /// <summary>
    /// Must write an interface pointer for riid into ppInterface and return an HRESULT.
    /// </summary>
    public abstract unsafe int CLRCreateInstance(
      [In] Guid* clsid,
      [In] Guid* riid,
      [Out] void** ppInterface);
  }

  public class CoreClrDebuggingFactory : ClrDebuggingFactory
  {
    private readonly DbgShimInterop myDbgShimInterop;

    public CoreClrDebuggingFactory(DbgShimInterop dbgShimInterop)
    {
      myDbgShimInterop = dbgShimInterop;
    }

    public override unsafe int CLRCreateInstance(Guid* clsid, Guid* riid, void** ppInterface)
    {
      // Delegates to the function pointer held by the dbgshim interop object.
      return myDbgShimInterop.CLRCreateInstance.Invoke(clsid, riid, ppInterface);
    }
  }

  public class DesktopClrDebuggingFactory : ClrDebuggingFactory
  {
    public override unsafe int CLRCreateInstance(
      Guid* clsid,
      Guid* riid,
      void** ppInterface)
    {
      // Calls the CLRCreateInstance export of mscoree directly.
      return MscoreeDll.CLRCreateInstance(
        clsid,
        riid,
        ppInterface);
    }
  }
}
