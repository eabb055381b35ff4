// Stand-in for the IDE platform's action bars in WPF (JetBrains.UI.ActionSystem.ActionBar): a context menu of an
// action group shown over a WPF element. Plain: it is recorded as the WinForms menus are.
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Lifetimes;

namespace JetBrains.UI.ActionSystem.ActionBar
{
  public static class ActionBarManagerWpfEx
  {
    public static void ShowPopupMenuInAvalonElement(this IActionBarManager manager, Lifetime lifetime, IThreading threading,
      UIElement element, string actionGroupId, Point location)
    {
      if (manager is ActionBarManager recording)
        recording.ShownMenus.Add(actionGroupId + " at " + location);
    }

    /// <summary>As above, with the data rules given.</summary>
    public static void ShowPopupMenuInAvalonElement(this IActionBarManager manager, Lifetime lifetime, IThreading threading,
      UIElement element, string actionGroupId, Point location, object dataRules) =>
      manager.ShowPopupMenuInAvalonElement(lifetime, threading, element, actionGroupId, location);
  }
}
