// Stand-in for the IDE platform's action bars (JetBrains.Application.UI.ActionSystem.ActionBar.IActionBarManager),
// their WPF side: toolbars and popup menus made from action groups for WPF elements. Plain: a bar is an empty
// toolbar; a menu shown by stubs/Platform's ActionBarManager is recorded, not drawn.
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public static class ActionBarManagerWpfEx
  {
    public static UIElement CreateActionBarForAvalonControl(this IActionBarManager manager, Lifetime lifetime, string actionGroupId, FrameworkElement owner) =>
      new ToolBar {Tag = actionGroupId};

    public static void ShowPopupMenuInAvalonElement(this IActionBarManager manager, Lifetime lifetime, IShellLocks locks, UIElement element,
      string actionGroupId, Point position) =>
      (manager as ActionBarManager)?.ShownMenus.Add(actionGroupId + " at " + position);
  }

  /// <summary>Says which actions are available in a context.</summary>
  public interface IActionsAvailabilityService
  {
  }
}

namespace JetBrains.UI.ActionSystem.ActionBar
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
