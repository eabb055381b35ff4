// Stand-in for the IDE platform's popups (JetBrains.UI.Controls.Utils.GoTransparentOnControlKey): makes a native popup
// window see-through while Ctrl is held. Plain: there is no native window here; it keeps the handle for its lifetime.
using System;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.UI.Controls.Utils
{
  public unsafe class GoTransparentOnControlKey
  {
    public GoTransparentOnControlKey(Lifetime lifetime, void* hwnd, IShellLocks locks)
    {
      Handle = (IntPtr) hwnd;
    }

    public IntPtr Handle { get; }
  }
}
