/*
 * A checkable tree-grid panel that lists text occurrences from a given browser descriptor. It is
 * built on the PSI tree-grid browser, and its shell services come from Shell.Instance. The panel's
 * lifetime also ends the descriptor's lifetime. Rows get check boxes, and the grid stretches
 * vertically inside a panel at least 300 by 300. The system theme is forced on the panel for as
 * long as the panel lives.
 */
using JetBrains.Application.changes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Progress;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.BindableLinq;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Options.OptionsPage.Settings;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement;
using JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.PreviewPanel;
using JetBrains.Util;
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.PreviewControl;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class TextOccurrencesPanel : TreeGridBrowserPanelPsi
  {
    public TextOccurrencesPanel(Lifetime lifetime, TreeModelBrowserDescriptor descriptor)
      : base(
        lifetime, descriptor, Shell.Instance.GetComponent<IUIApplication>(),
        Shell.Instance.GetComponent<IActionBarManager>(), Shell.Instance.GetComponent<ChangeManager>(), Shell.Instance.GetComponent<ResultListManager>(), Shell.Instance.GetComponent<IWindowsHookManager>())
    {
      // Terminating the descriptor's lifetime definition here means the descriptor never outlives
      // the panel that shows it.
      lifetime.AddAction(() => descriptor.LifetimeDefinition.Terminate());

      // These check boxes raise the CheckedStateChanged events that TextualChangesRefactoringPanel
      // turns into each marker's Included flag.
      myTreeGridPresentableView.IsCheckable = true;

      myTreeGridPresentableView.VerticalAlignment = VerticalAlignment.Stretch;
      MinHeight = 300;
      MinWidth = 300;

      ForceSystemThemeHack.Apply(lifetime, Shell.Instance.GetComponent<IThreading>(), this);
    }
  }
}
