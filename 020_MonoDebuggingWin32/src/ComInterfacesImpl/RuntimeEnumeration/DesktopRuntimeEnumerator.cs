/*
 * Lists the installed desktop runtimes and converts each to RuntimeInfo, keeping their order; the
 * conversion runs lazily, each time the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration
{
  public class DesktopRuntimeEnumerator : IRuntimeEnumerator
  {
    public IEnumerable<RuntimeInfo> EnumerateRuntimeInfos()
    {
      List<ICLRRuntimeInfo> installedRuntimes = CorDebugFactory.GetInstalledRuntimes();
      return installedRuntimes.Select(x => x.ToRuntimeInfo());
    }
  }
}
