// Stand-in for the IDE platform's popup layout (JetBrains.Application.UI.PopupLayout.PopupWindowContextSource): where
// a popup is placed. Plain marker.
namespace JetBrains.Application.UI.PopupLayout
{
  public class PopupWindowContextSource
  {
  }
}
