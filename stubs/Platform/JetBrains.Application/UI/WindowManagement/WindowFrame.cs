// Stand-in for the IDE platform's window management (JetBrains.Application.UI.WindowManagement.WindowFrame): where a
// control is hosted: whether it is visible on the screen, the native window it sits in, requests to switch to it, and
// its closing, its lifetime. Plain: properties that keep what they are given; a frame lives for ever.
using System;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.WindowManagement
{
  public class WindowFrame
  {
    public WindowFrame(IThreading threading)
    {
      Threading = threading;
    }

    public static WindowFrame CreateDummyFrame(IThreading threading) => new WindowFrame(threading);

    public IThreading Threading { get; }
    public IProperty<bool> IsVisibleOnScreen { get; } = new Property<bool>("WindowFrame.IsVisibleOnScreen");
    public IProperty<IntPtr> RootParentHwnd { get; } = new Property<IntPtr>("WindowFrame.RootParentHwnd");
    public ISimpleSignal SwitchToFrameRequested { get; } = new SimpleSignal("WindowFrame.SwitchToFrameRequested");

    /// <summary>Fired when the frame's window is closed.</summary>
    public ISimpleSignal Closed { get; } = new SimpleSignal("WindowFrame.Closed");

    public Lifetime Lifetime => Lifetime.Eternal;
  }
}
