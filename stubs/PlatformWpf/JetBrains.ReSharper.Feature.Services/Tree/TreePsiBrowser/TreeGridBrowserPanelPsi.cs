// Stand-in for the IDE's tree browsers
// (JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser.TreeGridBrowserPanelPsi): a WPF grid that shows a
// descriptor's tree. Plain: a grid of two rows and three columns holding the descriptor's model in its second row;
// nothing is laid out here.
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
    public TreeGridBrowserPanelPsi(Lifetime lifetime, TreeModelBrowserDescriptorBase descriptor, IUIApplication environment,
      IActionBarManager actionBarManager, ChangeManager changeManager, ResultListManager resultListManager, IWindowsHookManager windowsHookManager)
    {
      Descriptor = descriptor;
      this.Rows("Auto", "*").Cols("*", "*", "*");
    }

    public TreeModelBrowserDescriptorBase Descriptor { get; }
  }
}
