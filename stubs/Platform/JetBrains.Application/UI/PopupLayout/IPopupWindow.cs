// Stand-in for the IDE platform's popups (JetBrains.Application.UI.PopupLayout.IPopupWindow): a popup window that can
// be shown and hidden.
namespace JetBrains.Application.UI.PopupLayout
{
  public interface IPopupWindow
  {
    bool IsVisible { get; }

    void ShowWindow();

    void HideWindow();
  }
}
