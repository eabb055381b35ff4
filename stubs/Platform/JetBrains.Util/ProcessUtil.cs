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

    /// <summary>Resumes a suspended thread of another process (Windows).</summary>
    public static void ResumeThread(uint threadId)
    {
      const uint threadSuspendResume = 0x2;
      var handle = OpenThread(threadSuspendResume, false, threadId);
      if (handle == System.IntPtr.Zero) throw new System.ComponentModel.Win32Exception();
      try
      {
        if (ResumeThread(handle) == unchecked((uint) -1)) throw new System.ComponentModel.Win32Exception();
      }
      finally
      {
        CloseHandle(handle);
      }
    }

    [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
    private static extern System.IntPtr OpenThread(uint desiredAccess, bool inheritHandle, uint threadId);

    [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
    private static extern uint ResumeThread(System.IntPtr thread);

    [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
    private static extern bool CloseHandle(System.IntPtr handle);
  }
}
