// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout.PopupWindowManager): the popups
// shown. A plain component.
namespace JetBrains.Application.UI.PopupLayout
{
  public class PopupWindowManager
  {
  }
}
