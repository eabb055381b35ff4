/*
 * Tests the tree-model browser panel over the example host's fruit tree. It checks that next and
 * previous navigation move the view's focus, and that the panel's data rules publish its view and
 * focused nodes. It also checks that pressing Return makes the panel the current result list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.ResultList;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;
using JetBrains.IDE.ResultList;
using JetBrains.Lifetimes;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using TreeModelViewExample;
using Xunit;

namespace JetBrains.Psi.Features.UI.Tests
{
  public class BrowserPanelTests
  {
    /// <summary>
    /// Wires the base constructor from the example host; the view factory ignores the panel and
    /// model it receives and returns the host's view.
    /// </summary>
    private class Panel : TreeModelBrowserPanel
    {
      public Panel(Host host, ResultListManager results)
        : base((panel, model) => host.CreateView(), host.Descriptor, host.Environment, new ActionBarManager(host.ActionManager), results,
          new WindowsHookManager())
      {
      }
    }

    [Fact]
    public void PanelGoesToNextAndPreviousOccurrenceAndPublishesItsView()
    {
      var host = new Host().WithFruits();
      var results = new ResultListManager();
      var panel = new Panel(host, results);
      var view = (ExampleView) panel.Tree;
      IResultListHandler handler = panel;
      // This context's action manager resolves only IShellLocks, from the host, and returns null
      // for every other type.
      var context = new ActionManager(type => type == typeof(IShellLocks) ? host.Environment.ShellLocks : null).DataContexts
        .CreateWithDataRules(Lifetime.Eternal, new IDataRule[0]);

      // Each handler call returns an action, and only invoking that action moves the focus: first
      // to Apples, then to Gala, and back to Apples.
      handler.GoToNextLocation(Lifetime.Eternal, context, new ActionPresentation())();
      Assert.Equal("Apples", view.FocusedNode.ToModel().DataValue);
      handler.GoToNextLocation(Lifetime.Eternal, context, new ActionPresentation())();
      Assert.Equal("Gala", view.FocusedNode.ToModel().DataValue);
      handler.GoToPrevLocation(Lifetime.Eternal, context, new ActionPresentation())();
      Assert.Equal("Apples", view.FocusedNode.ToModel().DataValue);

      // The panel's own data rules must give its view as TREE_MODEL_VIEW and the focused Apples
      // node as TREE_MODEL_NODES.
      var panelContext = host.ActionManager.DataContexts.CreateWithDataRules(Lifetime.Eternal, ((IDataRuleProvider) panel).GetDataRules());
      Assert.Same(view, panelContext.GetData(TreeModelBrowserX.TREE_MODEL_VIEW));
      Assert.Equal(new[] { host.Node("Apples") }, panelContext.GetData(TreeModelBrowser.TREE_MODEL_NODES));

      // Opening an item publishes the panel as the current result list.
      Host.Press(view, Keys.Return);
      Assert.Same(panel, results.Current);
    }
  }
}
