// Stand-in for the IDE platform's action bars (JetBrains.Application.UI.ActionSystem.ActionBar.IActionBarManager):
// tool bars and context menus of action groups (the WPF ones are in stubs/PlatformIde). Plain: a shown menu is
// recorded, not drawn.
using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Loader;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ActionSystem.ActionBar
{
  public interface IActionBarManager
  {
    IActionManager ActionManager { get; }

    /// <summary>The icons the bars show.</summary>
    JetBrains.Application.Icons.IThemedIconManager ThemedIconManager { get; }

    void ShowPopupMenuInWinFormsControl(Lifetime lifetime, IThreading threading, Control owner, Control dataContextControl,
      string actionGroupId, Point location);

    /// <summary>A tool bar of the group whose actions update with the data rules given.</summary>
    IActionBar CreateActionBar(Lifetime lifetime, IActionGroupDef group, bool horizontal, Func<IEnumerable<IDataRule>> dataRules);
  }

  public class ActionBarManager : IActionBarManager
  {
    public ActionBarManager(IActionManager actionManager) { ActionManager = actionManager; }

    public IActionManager ActionManager { get; }
    public JetBrains.Application.Icons.IThemedIconManager ThemedIconManager { get; set; }

    /// <summary>The menus shown, as "group id at location".</summary>
    public List<string> ShownMenus { get; } = new List<string>();

    public void ShowPopupMenuInWinFormsControl(Lifetime lifetime, IThreading threading, Control owner, Control dataContextControl,
      string actionGroupId, Point location) =>
      ShownMenus.Add(actionGroupId + " at " + location);

    public IActionBar CreateActionBar(Lifetime lifetime, IActionGroupDef group, bool horizontal, Func<IEnumerable<IDataRule>> dataRules) =>
      new ActionBar(group, dataRules);
  }
}

namespace JetBrains.Application.UI.ActionSystem.ActionList
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.ActionSystem.Text
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
