// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout.MainWindowPopupWindowContext,
// IMainWindowPopupWindowContext): popups placed over the main window. A plain component.
namespace JetBrains.Application.UI.PopupLayout
{
  public interface IMainWindowPopupWindowContext
  {
  }

  public class MainWindowPopupWindowContext : IMainWindowPopupWindowContext
  {
  }
}
