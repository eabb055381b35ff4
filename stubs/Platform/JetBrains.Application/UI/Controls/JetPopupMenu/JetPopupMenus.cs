// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.JetPopupMenus): the
// shell component that makes and shows popup menus. Plain: nothing is drawn; the menus shown are kept, in order.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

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

    /// <summary>Makes a menu, lets the caller fill it for the menu's lifetime and keeps it as shown; the lifetime
    /// ends when the menu closes, here at once.</summary>
    public void ShowModal(JetPopupMenu.ShowWhen when, Action<Lifetime, JetPopupMenu> fill)
    {
      var menu = Create();
      Lifetime.Using(lifetime =>
      {
        fill(lifetime, menu);
        ShowModal(menu, when);
      });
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
