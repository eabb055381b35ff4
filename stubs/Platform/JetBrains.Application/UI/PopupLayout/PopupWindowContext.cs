// Stand-in for the IDE platform's popup contexts (JetBrains.Application.UI.PopupLayout.PopupWindowContext,
// PopupWindowContextSource): what a popup is shown for — where it is laid out and the signals of the user acting
// elsewhere (scrolling, changing the selection, leaving), which close or move it — and the maker of such a context.
using System;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public abstract class PopupWindowContext
  {
    protected readonly Lifetime myLifetime;

    protected PopupWindowContext(Lifetime lifetime, IActionManager actionManager)
    {
      myLifetime = lifetime;
      ActionManager = actionManager;
    }

    public Lifetime Lifetime => myLifetime;
    public IActionManager ActionManager { get; }
    public SimpleSignal AnyOtherAction { get; } = new SimpleSignal("PopupWindowContext.AnyOtherAction");
    public SimpleSignal SelectionChanged { get; } = new SimpleSignal("PopupWindowContext.SelectionChanged");
    public SimpleSignal Scroll { get; } = new SimpleSignal("PopupWindowContext.Scroll");
    public SimpleSignal Deactivated { get; } = new SimpleSignal("PopupWindowContext.Deactivated");

    protected void FireAnyOtherAction() => AnyOtherAction.Fire();
    protected void FireSelectionChanged() => SelectionChanged.Fire();
    protected void FireScroll() => Scroll.Fire();
    protected void FireDeactivated() => Deactivated.Fire();

    public abstract IPopupLayouter CreateLayouter(Lifetime lifetime);
  }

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
