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

    /// <summary>The key's state: negative while it is held.</summary>
    [DllImport("user32.dll")]
    public static extern short GetKeyState(int virtualKey);

    public static class Helpers
    {
      public static bool PostMessage(IntPtr hWnd, WindowsMessages msg, IntPtr wParam, IntPtr lParam) =>
        User32Dll.PostMessage(hWnd, (uint) msg, wParam, lParam);
    }
  }

  public enum VKeyCode
  {
    Shift = 0x10,
    Control = 0x11,
    Alt = 0x12,
    Escape = 0x1B
  }
}
