// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupPopupWindowContext): the context of a popup shown
// beside a lookup: laid out at the lookup's completion range.
using System.Windows;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupPopupWindowContext : PopupWindowContext
  {
    private readonly LookupBase myLookup;

    public LookupPopupWindowContext(Lifetime lifetime, LookupBase lookup, IActionManager actionManager, IWindowsHookManager hookManager,
      LookupAndParameterInfoLayoutersManager layoutersManager) : base(lifetime, actionManager)
    {
      myLookup = lookup;
    }

    public override IPopupLayouter CreateLayouter(Lifetime lifetime)
    {
      var start = myLookup.TextControl.Coords.FromDocOffset(myLookup.TextRange.StartOffset).ToScreen();
      return new DockingLayouter(lifetime, new StaticAnchoringRect(lifetime, new Rect(start.X, start.Y, start.Width, start.Height)),
        Anchoring2D.AnchorBottomOrTop);
    }
  }
}
