// Stand-in for the IDE platform's popups (JetBrains.Application.UI.PopupLayout.IMainWindowPopupWindowContext): makes
// the context of a popup shown over the main window.
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public interface IMainWindowPopupWindowContext
  {
    PopupWindowContext Create(Lifetime lifetime);
  }
}
