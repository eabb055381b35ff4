// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.User32Dll): calls into user32,
// which exists on Windows only.
using System;
using System.Runtime.InteropServices;

namespace JetBrains.Interop.WinApi
{
  public static class User32Dll
  {
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    public static class Helpers
    {
      public static bool PostMessage(IntPtr hWnd, WindowsMessages msg, IntPtr wParam, IntPtr lParam) =>
        User32Dll.PostMessage(hWnd, (uint) msg, wParam, lParam);
    }
  }
}
