/*
 * Creates ETW sessions whose life is bound to a Lifetime. Each takes a handle together with the
 * pid of the process that owns it, and the CLR variant also takes a target pid and a rundown flag.
 */
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Platform.Interop.WinApi;
using JetBrains.Util;

namespace DORSANEX.Plugin.DorsanexEtwCollector
{
  public interface IDorsanexEtwController
  {
    void CreateProcessSession(Lifetime lifetime, int handleOwnerPid, int handle);
    void CreateClrSession(Lifetime lifetime, int targetPid, int handleOwnerPid, int handle, bool withRundown);
  }
}
