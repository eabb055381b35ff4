// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.JetPopupMenu): one
// popup menu, where it shows and what it shows when it has no items. Plain: it keeps what it is given.
using System.Collections.Generic;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  public class JetPopupMenu
  {
    public enum ShowWhen
    {
      SourceControlIsSelected,
      MouseAnchor,
    }

    public PopupWindowContextSource PopupWindowContextSource { get; set; }

    public WindowlessControlAutomation NoItemsBanner { get; set; }

    /// <summary>Where the menu shows, as the front end gives it.</summary>
    public object PopupWindowContext { get; set; }

    /// <summary>The keys of the menu's items, in order; DescribeItem asks for each one's text and icon.</summary>
    public JetPopupMenuItemKeys ItemKeys { get; } = new JetPopupMenuItemKeys();

    public ISignal<DescribeItemEventArgs> DescribeItem { get; } = new Signal<DescribeItemEventArgs>("DescribeItem");

    /// <summary>The key of the clicked item.</summary>
    public ISignal<object> ItemClicked { get; } = new Signal<object>("ItemClicked");

    public JetPopupMenuDocument Document { get; } = new JetPopupMenuDocument();
  }

  /// <summary>The keys of a menu's items; keys of any type can be added in a batch.</summary>
  public class JetPopupMenuItemKeys : List<object>
  {
    public void AddRange(System.Collections.IEnumerable keys)
    {
      foreach (var key in keys)
        Add(key);
    }
  }
}
