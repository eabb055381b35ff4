// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.JetPopupMenus): the
// shell component that makes and shows popup menus. Plain: nothing is drawn; the menus shown are kept, in order.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  public class JetPopupMenus
  {
    private readonly List<JetPopupMenu> myShown = new List<JetPopupMenu>();

    public JetPopupMenu Create() => new JetPopupMenu();

    public void ShowModal(JetPopupMenu menu, JetPopupMenu.ShowWhen when)
    {
      lock (myShown) myShown.Add(menu);
    }

    public IReadOnlyList<JetPopupMenu> Shown
    {
      get
      {
        lock (myShown) return myShown.ToArray();
      }
    }
  }
}
