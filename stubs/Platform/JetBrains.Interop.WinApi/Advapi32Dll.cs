// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.Advapi32Dll): calls into
// advapi32, which exists on Windows only.
using System.Runtime.InteropServices;

namespace JetBrains.Interop.WinApi
{
  public static unsafe class Advapi32Dll
  {
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern int OpenProcessToken(void* processHandle, uint desiredAccess, void** tokenHandle);
  }
}
