// Stand-in for the IDE platform's popups (JetBrains.UI.PopupLayout.PopupWindowManager): makes popup windows of
// controls in a popup context, for a lifetime. Plain: a popup window is a PopupFormController holding the control;
// nothing is shown on the screen.
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.UI.PopupLayout
{
  public class PopupWindowManager
  {
    public IPopupWindow CreatePopupWindow(LifetimeDefinition definition, object control, PopupWindowContext context)
    {
      var popup = new PopupFormController(control, context);
      definition.Lifetime.OnTermination(popup.HideWindow);
      return popup;
    }
  }
}
