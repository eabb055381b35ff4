// Stand-in for the maker's utility library (JetBrains.Util.ProcessUtil): facts about another process (Windows).
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using JetBrains.Interop.WinApi;

namespace JetBrains.Util
{
  public static class ProcessUtil
  {
    /// <summary>Whether the process (by an open handle) is a 64-bit one: on a 64-bit Windows, one that does not run
    /// under WOW64.</summary>
    public static unsafe bool Is64BitProcess(void* processHandle)
    {
      if (!Environment.Is64BitOperatingSystem) return false;
      if (Kernel32Dll.IsWow64Process(processHandle, out var wow64) == 0)
        throw new Win32Exception(Marshal.GetLastWin32Error());
      return wow64 == 0;
    }
  }
}
