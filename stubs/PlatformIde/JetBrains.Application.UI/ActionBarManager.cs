// Stand-in for the IDE platform's action bars (JetBrains.Application.UI.ActionSystem.ActionBar.IActionBarManager):
// toolbars and popup menus made from action groups for WPF elements. Interface only: the host makes them.
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public interface IActionBarManager
  {
    IActionManager ActionManager { get; }
    JetBrains.Application.Icons.IThemedIconManager ThemedIconManager { get; }
    UIElement CreateActionBarForAvalonControl(Lifetime lifetime, string actionGroupId, FrameworkElement owner);
    void ShowPopupMenuInAvalonElement(Lifetime lifetime, IShellLocks locks, UIElement element, string actionGroupId, Point position);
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
