// Stand-in for the IDE platform's window management (JetBrains.Application.UI.WindowManagement: the frame of a WPF
// element that hosts an editor). Plain: a frame of its own for the element.
using System.Windows;
using JetBrains.Application.Threading;

namespace JetBrains.Application.UI.WindowManagement
{
  public static class AvalonFrameEx
  {
    public static WindowFrame CreateAvalonFrame(this IShellLocks locks, UIElement parent) => new WindowFrame(locks);
  }
}
