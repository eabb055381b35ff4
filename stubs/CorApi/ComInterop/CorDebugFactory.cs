// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.CorDebugFactory): creates
// the .NET Framework debugger objects through mscoree's metahost. Plain: without Windows and an installed
// .NET Framework there is no metahost, so each call throws PlatformNotSupportedException.
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class CorDebugFactory
  {
    /// <summary>The runtime version ("v4.0.30319") that the executable was built against.</summary>
    public static string GetDebuggerVersionFromFile(FileSystemPath executable) => throw Native.NoRuntime("GetDebuggerVersionFromFile");

    public static List<ICLRRuntimeInfo> GetInstalledRuntimes() => throw Native.NoRuntime("GetInstalledRuntimes");

    public static List<string> GetInstalledRuntimeVersions() => throw Native.NoRuntime("GetInstalledRuntimeVersions");

    /// <summary>The versions of the runtimes loaded into the process; inaccessible is set when it can't be opened.</summary>
    public static List<string> GetProcessLoadedRuntimeVersions(uint processId, out bool inaccessible) => throw Native.NoRuntime("GetProcessLoadedRuntimeVersions");

    public static unsafe List<string> GetProcessLoadedRuntimeVersions(void* processHandle, uint processId) => throw Native.NoRuntime("GetProcessLoadedRuntimeVersions");

    /// <summary>An ICorDebug of the debugging services that match the debuggee's runtime version.</summary>
    public static ICorDebug CreateFromDebuggeeVersion(string debuggeeVersion) => throw Native.NoRuntime("CreateFromDebuggeeVersion");
  }
}
