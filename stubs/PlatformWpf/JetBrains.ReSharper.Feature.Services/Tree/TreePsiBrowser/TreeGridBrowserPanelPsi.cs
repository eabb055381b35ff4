// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser.TreeGridBrowserPanelPsi): a WPF grid that shows a
// descriptor's tree in a tree grid, whose rows may have check boxes. Plain: a grid of two rows and three columns that
// keeps the descriptor and holds an empty grid view; nothing is laid out here.
using System.Windows.Controls;
using JetBrains.Application.changes;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Lifetimes;
using JetBrains.UI.Extensions;

namespace JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser
{
  public class TreeGridBrowserPanelPsi : Grid
  {
    protected readonly TreeGridPresentableView myTreeGridPresentableView = new TreeGridPresentableView();

    public TreeGridBrowserPanelPsi(Lifetime lifetime, TreeModelBrowserDescriptorBase descriptor, IUIApplication environment,
      IActionBarManager actionBarManager, ChangeManager changeManager, ResultListManager resultListManager, IWindowsHookManager windowsHookManager)
    {
      Descriptor = descriptor;
      this.Rows("Auto", "*").Cols("*", "*", "*");
      Children.Add(myTreeGridPresentableView);
    }

    public TreeModelBrowserDescriptorBase Descriptor { get; }

    /// <summary>Raised when a row's check box changes.</summary>
    public event NodeCheckedStateChangedEventHandler CheckedStateChanged;

    public class TreeGridPresentableView : UserControl
    {
      public bool IsCheckable { get; set; }
    }
  }
}
