// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout): where a popup window opens,
// anchored to a point on screen. Plain: the layouters keep their anchor.
using System;
using System.Windows;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public interface IPopupLayouter
  {
  }

  public interface IAnchoringRect
  {
  }

  public class StaticAnchoringRect : IAnchoringRect
  {
    public StaticAnchoringRect(Lifetime lifetime, Point point)
    {
      Point = point;
    }

    public Point Point { get; }
  }

  public class DockingLayouter : IPopupLayouter
  {
    public DockingLayouter(Lifetime lifetime, IAnchoringRect anchor)
    {
      Anchor = anchor;
    }

    public IAnchoringRect Anchor { get; }
  }

  public abstract class PopupWindowContext
  {
    protected PopupWindowContext(Lifetime lifetime, IActionManager actionManager)
    {
      Lifetime = lifetime;
      ActionManager = actionManager;
    }

    public Lifetime Lifetime { get; }
    public IActionManager ActionManager { get; }
    public abstract IPopupLayouter CreateLayouter(Lifetime lifetime);
  }

  /// <summary>Makes the popup context for a lifetime, when a popup is about to open.</summary>
  public class PopupWindowContextSource
  {
    private readonly Func<Lifetime, PopupWindowContext> myFactory;

    public PopupWindowContextSource(Func<Lifetime, PopupWindowContext> factory)
    {
      myFactory = factory;
    }

    public PopupWindowContext Create(Lifetime lifetime) => myFactory(lifetime);
  }
}

namespace JetBrains.Application.UI.DataContext
{
  public static class UIDataConstants
  {
    public static readonly DataConstant<PopupLayout.PopupWindowContextSource> PopupWindowContextSource =
      new DataConstant<PopupLayout.PopupWindowContextSource>("PopupWindowContextSource");
  }
}
