// Stand-in for the IDE platform's popups (JetBrains.Application.UI.PopupLayout: a popup context laid out by another
// layouter).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public static class PopupWindowContextEx
  {
    public static PopupWindowContext OverrideLayouter(this PopupWindowContext context, Lifetime lifetime, Func<Lifetime, IPopupLayouter> layouter) =>
      new OverridingContext(lifetime, context, layouter);

    private sealed class OverridingContext : PopupWindowContext
    {
      private readonly Func<Lifetime, IPopupLayouter> myLayouter;

      public OverridingContext(Lifetime lifetime, PopupWindowContext inner, Func<Lifetime, IPopupLayouter> layouter)
        : base(lifetime, inner.ActionManager)
      {
        myLayouter = layouter;
      }

      public override IPopupLayouter CreateLayouter(Lifetime lifetime) => myLayouter(lifetime);
    }
  }
}
