/*
 * Reports exactly one runtime, the one given at construction, so library lookups always resolve
 * against that runtime's directory.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration
{
  public class CoreClrRuntimeEnumerator : IRuntimeEnumerator
  {
    private RuntimeInfo RuntimeInfo;

    public CoreClrRuntimeEnumerator(RuntimeInfo runtimeInfo)
    {
      RuntimeInfo = runtimeInfo;
    }

    public IEnumerable<RuntimeInfo> EnumerateRuntimeInfos()
    {
      return new[] { RuntimeInfo };
    }
  }
}
