/*
 * Tree grid panel for local history: on top of what the base browser panel builds from the
 * descriptor, it adds a filter panel for the same filtered history.
 */
using System.Windows.Controls;
using JetBrains.Annotations;
using JetBrains.Application.changes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser;
using JetBrains.UI.Extensions;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory.UI
{
  public class LocalHistoryTreePanel : TreeGridBrowserPanelPsi
  {
    public LocalHistoryTreePanel([NotNull] Lifetime lifetime, [NotNull] TreeModelBrowserDescriptorBase descriptor, 
      [NotNull] IUIApplication environment, [NotNull] IActionBarManager actionBarManager, [NotNull] ChangeManager changeManager, 
      [NotNull] ResultListManager resultListManager, [NotNull] IWindowsHookManager windowsHookManager, IFilteredHistory filteredHistory) 
      : base(lifetime, descriptor, environment, actionBarManager, changeManager, resultListManager, windowsHookManager)
    {
      // The filter panel is wrapped in a ContentPresenter and placed in the panel's grid through
      // InGrid(0, 1, 3).
      Children.Add(new ContentPresenter{ Content = new LocalHistoryFilterPanel(filteredHistory)}.InGrid(0, 1, 3));
    }
  }
}
