// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.Kernel32Dll, Advapi32Dll): calls
// into kernel32 and advapi32, which exist on Windows only.
using System.Runtime.InteropServices;

namespace JetBrains.Interop.WinApi
{
  public static unsafe class Kernel32Dll
  {
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern void* OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int CloseHandle(void* hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int IsWow64Process(void* hProcess, out int wow64Process);
  }

  public static unsafe class Advapi32Dll
  {
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern int OpenProcessToken(void* processHandle, uint desiredAccess, void** tokenHandle);
  }
}
