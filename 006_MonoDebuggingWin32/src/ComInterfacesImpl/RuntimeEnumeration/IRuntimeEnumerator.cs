/*
 * Contract for enumerating RuntimeInfo entries as a sequence.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration
{
  public interface IRuntimeEnumerator
  {
    IEnumerable<RuntimeInfo> EnumerateRuntimeInfos();
  }
}
