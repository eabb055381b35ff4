/*
 * Converts an ICLRRuntimeInfo into a RuntimeInfo that pairs the runtime version with its
 * directory. Both are read from the COM object on each call.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration;

namespace Mono.Debugging.Win32.Utils
{
  public static class ClrRuntimeInfoUtil
  {
    public static RuntimeInfo ToRuntimeInfo([NotNull] this ICLRRuntimeInfo clrRuntimeInfo)
    {
      Version version = clrRuntimeInfo.GetVersion();
      FileSystemPath runtimeDirectory = clrRuntimeInfo.GetRuntimeDirectory();
      return new RuntimeInfo(version, runtimeDirectory);
    }
  }
}
