// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.JetPopupMenu): one
// popup menu, where it shows and what it shows when it has no items. Plain: it keeps what it is given.
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.PopupLayout;

namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  public class JetPopupMenu
  {
    public enum ShowWhen
    {
      SourceControlIsSelected,
    }

    public PopupWindowContextSource PopupWindowContextSource { get; set; }

    public WindowlessControlAutomation NoItemsBanner { get; set; }
  }
}
