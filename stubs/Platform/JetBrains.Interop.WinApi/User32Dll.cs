// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.User32Dll): calls into user32,
// which exists on Windows only; elsewhere most calls do nothing, and SetActiveWindow and IsWindow work on this
// process's WinForms windows.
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

    [DllImport("user32.dll", EntryPoint = "SetFocus")]
    private static extern unsafe void* SetFocusNative(void* hWnd);

    [DllImport("user32.dll", EntryPoint = "GetParent")]
    private static extern IntPtr GetParentNative(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "ScreenToClient")]
    private static extern bool ScreenToClientNative(IntPtr hWnd, ref System.Drawing.Point point);

    [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
    private static extern unsafe void* SetActiveWindowNative(void* hWnd);

    [DllImport("user32.dll", EntryPoint = "IsWindow")]
    private static extern bool IsWindowNative(IntPtr hWnd);

    private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    /// <summary>Gives the keyboard focus to the window (none for null); does nothing off Windows.</summary>
    public static unsafe void* SetFocus(void* hWnd) => IsWindows ? SetFocusNative(hWnd) : null;

    /// <summary>Activates the window; off Windows, the form of this process that has the handle.</summary>
    public static unsafe void* SetActiveWindow(void* hWnd)
    {
      if (IsWindows) return SetActiveWindowNative(hWnd);
      (System.Windows.Forms.Control.FromHandle((IntPtr) hWnd) as System.Windows.Forms.Form)?.Activate();
      return null;
    }

    public static class Helpers
    {
      /// <summary>The window's parent; off Windows, none (zero).</summary>
      public static IntPtr GetParent(IntPtr hWnd) => IsWindows ? GetParentNative(hWnd) : IntPtr.Zero;

      /// <summary>The screen rectangle in the window's client coordinates; off Windows, unchanged.</summary>
      public static System.Drawing.Rectangle ScreenToClient(IntPtr hWnd, System.Drawing.Rectangle rectangle)
      {
        if (!IsWindows) return rectangle;
        var location = rectangle.Location;
        ScreenToClientNative(hWnd, ref location);
        return new System.Drawing.Rectangle(location, rectangle.Size);
      }

      /// <summary>Whether the handle is a window; off Windows, whether it is a control of this process.</summary>
      public static bool IsWindow(IntPtr hWnd) => IsWindows ? IsWindowNative(hWnd) : System.Windows.Forms.Control.FromHandle(hWnd) != null;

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
