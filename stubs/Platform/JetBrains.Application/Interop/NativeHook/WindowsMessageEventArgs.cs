// Stand-in for the IDE platform's native hooks (JetBrains.Application.Interop.NativeHook.WindowsMessageEventArgs): a
// window message seen by a hook: the window it is for and where the mouse was. Plain: a data object.
using System;
using System.Drawing;

namespace JetBrains.Application.Interop.NativeHook
{
  public class WindowsMessageEventArgs : EventArgs
  {
    public WindowsMessageEventArgs(IntPtr windowHandle, Point location)
    {
      WindowHandle = windowHandle;
      Location = location;
    }

    public IntPtr WindowHandle { get; }
    public IntPtr HWnd => WindowHandle;

    /// <summary>The mouse position, in screen coordinates.</summary>
    public Point Location { get; }
  }
}
