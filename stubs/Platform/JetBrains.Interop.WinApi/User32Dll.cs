// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.User32Dll): calls into user32,
// which exists on Windows only; elsewhere SetActiveWindow and IsWindow work on this process's WinForms windows.
using System;
using System.Runtime.InteropServices;

namespace JetBrains.Interop.WinApi
{
  public static class User32Dll
  {
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
    private static extern unsafe void* SetActiveWindowNative(void* hWnd);

    [DllImport("user32.dll", EntryPoint = "IsWindow")]
    private static extern bool IsWindowNative(IntPtr hWnd);

    private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    /// <summary>Activates the window; off Windows, the form of this process that has the handle.</summary>
    public static unsafe void* SetActiveWindow(void* hWnd)
    {
      if (IsWindows) return SetActiveWindowNative(hWnd);
      (System.Windows.Forms.Control.FromHandle((IntPtr) hWnd) as System.Windows.Forms.Form)?.Activate();
      return null;
    }

    public static class Helpers
    {
      /// <summary>Whether the handle is a window; off Windows, whether it is a control of this process.</summary>
      public static bool IsWindow(IntPtr hWnd) => IsWindows ? IsWindowNative(hWnd) : System.Windows.Forms.Control.FromHandle(hWnd) != null;

      public static bool PostMessage(IntPtr hWnd, WindowsMessages msg, IntPtr wParam, IntPtr lParam) =>
        User32Dll.PostMessage(hWnd, (uint) msg, wParam, lParam);
    }
  }
}
