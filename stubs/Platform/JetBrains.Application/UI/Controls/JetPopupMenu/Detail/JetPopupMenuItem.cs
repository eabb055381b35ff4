// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.Detail.JetPopupMenuItem):
// an item of a popup menu: its key and how it looks. Plain: it keeps them.
using JetBrains.Application.UI.Controls.JetPopupMenu;

namespace JetBrains.Application.UI.Controls.JetPopupMenu.Detail
{
  public class JetPopupMenuItem
  {
    public JetPopupMenuItem(object key, SimpleMenuItem descriptor)
    {
      Key = key;
      Descriptor = descriptor;
    }

    public object Key { get; }
    public SimpleMenuItem Descriptor { get; }
  }
}
