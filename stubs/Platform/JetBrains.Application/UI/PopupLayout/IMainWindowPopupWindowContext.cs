// Stand-in for the IDE platform's popups (JetBrains.Application.UI.PopupLayout.IMainWindowPopupWindowContext): popups
// anchored to the IDE's main window: the source of their contexts, and the context of a popup shown over the window.
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.PopupLayout
{
  public interface IMainWindowPopupWindowContext
  {
    PopupWindowContextSource Source { get; }

    PopupWindowContext Create(Lifetime lifetime);
  }
}
