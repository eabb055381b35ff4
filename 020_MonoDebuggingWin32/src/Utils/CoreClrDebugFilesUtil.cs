/*
 * Builds a runtime enumerator that reports one CoreCLR runtime, located in the dbgshim library's
 * directory, with the given version.
 */
using JetBrains.Util;
using JetBrains.Debugger.CorApi.Pinvoke;
using Mono.Debugging.Win32.ComInterfacesImpl.RuntimeEnumeration;
using Microsoft.Diagnostics.Runtime;

namespace Mono.Debugging.Win32.Utils
{
  public static class CoreClrDebugFilesUtil
  {
    public static IRuntimeEnumerator CreateSimpleRuntimeEnumerator(this CoreClrDebugFiles coreClrFiles, VersionInfo versionInfo)
    {
      FileSystemPath fsPath = coreClrFiles.DbgShimLibrary.Directory;
      // The fields Major, Minor, Revision and Patch fill System.Version's major, minor, build and
      // revision slots in that order.
      System.Version version = new System.Version(versionInfo.Major, versionInfo.Minor, versionInfo.Revision, versionInfo.Patch);
      var runtimeInfo = new RuntimeInfo(version, fsPath);
      return new CoreClrRuntimeEnumerator(runtimeInfo);
    }
  }
}
