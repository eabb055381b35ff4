// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.Pinvoke.CoreClrProcessUtil): finds the
// coreclr.dll module loaded into a Windows process.
using System;
using System.Diagnostics;
using JetBrains.Util;

namespace JetBrains.Debugger.CorApi.Pinvoke
{
  public static class CoreClrProcessUtil
  {
    /// <summary>The module's file and base address; false when the process has no coreclr.dll loaded.</summary>
    public static unsafe bool TryLocateCoreClrModule(int processId, out FileSystemPath coreClrPath, out void* coreClrModule)
    {
      coreClrPath = null;
      coreClrModule = null;
      if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
      foreach (ProcessModule module in Process.GetProcessById(processId).Modules)
      {
        if (!string.Equals(module.ModuleName, "coreclr.dll", StringComparison.OrdinalIgnoreCase)) continue;
        coreClrPath = FileSystemPath.TryParse(module.FileName);
        coreClrModule = (void*) module.BaseAddress;
        return true;
      }
      return false;
    }
  }
}
