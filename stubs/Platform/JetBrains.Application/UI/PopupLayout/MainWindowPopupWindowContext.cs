// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout.MainWindowPopupWindowContext):
// popups placed over the main window. A plain component: there is no main window here, so it makes no context.
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public class MainWindowPopupWindowContext : IMainWindowPopupWindowContext
  {
    public PopupWindowContextSource Source => new PopupWindowContextSource(Create);

    public PopupWindowContext Create(Lifetime lifetime) => null;
  }
}
