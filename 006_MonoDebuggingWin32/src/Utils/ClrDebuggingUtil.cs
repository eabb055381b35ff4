/*
 * Opens a virtual debug process for a located CLR. The image base of the runtime module identifies
 * the CLR, and the reader is wrapped as the data target. The enumerator and the lifetime are
 * passed to the library provider.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.ComInterop.Impl;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Microsoft.Diagnostics.Runtime;
using Mono.Debugging.Win32.ClrDebugging;
using Mono.Debugging.Win32.ComInterfacesImpl;
using Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration;

namespace Mono.Debugging.Win32.Utils
{
  public static class ClrDebuggingUtil
  {
    public static ICorDebugProcess OpenVirtualProcess(
      this ClrDebugging.ClrDebugging clrDebugging,
      IDataReader reader,
      ClrInfo clrInfo,
      IRuntimeEnumerator enumerator,
      Lifetime lifetime)
    {
      return clrDebugging.OpenVirtualProcess(clrInfo.ModuleInfo.ImageBase, new CorDebugDataTargetImpl(reader), new CLRDebuggingLibraryProviderImpl(lifetime, enumerator));
    }
  }
}
