/*
 * Hosts a WPF tree view inside a tree-model browser panel and forwards the panel's operations to
 * it. CreateTree builds the view, attaches presenters and event handlers, and stores it in
 * myTreeView. Model replacement, presentation refresh, expand, collapse, focus and selection
 * lookups are then delegated to that view. Context-menu requests and node activation raised by the
 * view come back through the handlers wired in CreateTree. GetDataRules publishes the panel as
 * ITreePanelActions together with the view's own data rules. Every member that dereferences
 * myTreeView expects CreateTree to have run first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Persistence;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.IDE;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.ActionSystem.ActionBar;
using JetBrains.UI.Controls.TreeListView;
using JetBrains.Util;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.Psi.Features.UIInteractive.Core.Tree.TreePsiBrowser
{
  public class MyTreeModelBrowserPanelWPF : MyTreeModelBrowserPanelImpl, ITreePanelActions, IDataRuleProvider
  {
    /// <summary>
    /// Null until CreateTree assigns it.
    /// </summary>
    private TreeModelPresentableViewWPF myTreeView;
    private readonly IActionManager myActionManager;
    private readonly IWindowsHookManager myHookman;

    public MyTreeModelBrowserPanelWPF(Lifetime lifetime,
      TreeModelBrowserDescriptorBase descriptor, IUIApplication environment, IActionManager actionManager,
      IWindowsHookManager hookman)
      : base(lifetime, descriptor, environment)
    {
      myActionManager = actionManager;
      myHookman = hookman;
    }

    public TreeModelPresentableViewWPF TreeModelView
    {
      get
      {
        return myTreeView;
      }
    }

    protected sealed override void UpdateAllNodesPresentation()
    {
      myTreeView.UpdateAllNodesPresentation();
    }

    protected sealed override void ReplaceModel(TreeModel treeModel)
    {
      myTreeView.Model = treeModel;
    }

    protected override UIElement CreateTree()
    {
      myTreeView = CreateView();
      // CreateView is marked NotNull. This assertion catches an override that returns null before
      // any handlers are wired to it.
      Assertion.Assert(myTreeView != null, "Browser should create a view");

      myTreeView.Presenter = GetPresenter();
      // Section and separator nodes get their own presenters, keyed by node type. All other nodes
      // use the presenter from GetPresenter.
      myTreeView.CustomPresenters.Add(typeof(TreeSection), new LargeSectionNodePresenter(Environment));
      myTreeView.CustomPresenters.Add(typeof(TreeSeparator), new SeparatorNodePresenter(Environment));
      myTreeView.FocusedNodeChanged += (o, args) => OnFocusedNodeChanged(args);
      myTreeView.Navigate += NavigateNode;
      myTreeView.ContextMenuRequested += OnContextMenuRequested;

      // This runs after the default wiring, so a subclass sees a fully configured view and can add
      // to or adjust it.
      CustomizeTreeView(myTreeView);

      return myTreeView;
    }

    #region IDataRuleProvider implementation
    public IEnumerable<IDataRule> GetDataRules()
    {
      var rules = new List<IDataRule>();
      return AddRules(rules);
    }

    private IEnumerable<IDataRule> AddRules(IList<IDataRule> rules)
    {
      // The view adds its rules to the list first. A rule under TreeModelBrowser.TREE_ACTIONS that
      // resolves to this panel is then added on top.
      return DataRules.AddRule<ITreePanelActions>(myTreeView.AddDataRules(rules), "TreeModelBrowserPanelWPF", TreeModelBrowser.TREE_ACTIONS, this);
    }
    #endregion
    #region Customization methods

    protected virtual void CustomizeTreeView(TreeModelPresentableViewWPF treeModelView)
    {
    }

    #endregion

    [NotNull]
    protected virtual TreeModelPresentableViewWPF CreateView()
    {
      return new TreeModelPresentableViewWPF(Descriptor.Model, Descriptor, Environment, myActionManager, myHookman);
    }

    public void ExpandAll()
    {
      TreeModelView.ExpandAll();
    }

    public void CollapseAll()
    {
      TreeModelView.CollapseAll();
    }

    public void FocusOn(TreeModelNode node)
    {
      TreeModelView.FocusOn(node);
    }

    private void OnContextMenuRequested(TreeModelPresentableViewWPF tree, ContextMenuRequestArgs args)
    {
      // Without an action bar manager no menu can be shown, so the request is dropped.
      var manager = Shell.Instance.TryGetComponent<IActionBarManager>();
      if (manager == null)
        return;

      void Execute()
      {
        // The menu id is read and the popup is shown under a read lock. A null or empty id means
        // the descriptor defines no context menu.
        Environment.ShellLocks.ExecuteWithReadLock(() =>
        {
          var contextMenuId = Descriptor.ContextMenuID;
          if (string.IsNullOrEmpty(contextMenuId))
            return;

          manager.ShowPopupMenuInAvalonElement(myLifetime, Environment.Threading,
            myTreeView, contextMenuId, args.LocationRelativeToSender, null);
        });
      }

      // With GuardActions set, the reentrancy guard may run the menu now or queue it for later.
      // The local function captures args so the queued call still knows the click location.
      if (!Descriptor.GuardActions)
      {
        Execute();
      }
      else
      {
        Environment.Threading.ReentrancyGuard.ExecuteOrQueue("GuardedExecute", Execute);
      }
    }

    private void NavigateNode(object sender, ItemActivatedArgs args)
    {
      var node = args.SourceObject as TreeModelNode;
      Assertion.Assert(node != null, "treeModelNode!=null");
      // Guarded descriptors require activation to arrive inside a guarded context, and this
      // assertion checks that.
      if (Descriptor.GuardActions)
        Environment.Threading.ReentrancyGuard.AssertGuarded();
      // Holding Control asks Navigate to move focus to the target. Navigate's result decides
      // whether the event is marked handled.
      args.Handled = Navigate(node, args.ModifierKeys == ModifierKeys.Control);
    }

    protected virtual bool Navigate(TreeModelNode node, bool transferFocus)
    {
      // Single-click tab options are passed whatever modifier keys were held.
      return Descriptor.Navigate(node, myTreeView.WindowContextSource, transferFocus, TabOptions.SingleClick);
    }

    protected override TreeModelNode SelectedModel()
    {
      return myTreeView.SelectedModel;
    }
  }
}
