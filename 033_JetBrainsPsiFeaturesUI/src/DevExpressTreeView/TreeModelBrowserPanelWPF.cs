/*
 * Hosts a WPF tree model view inside a WinForms panel by wrapping it in an element host, and
 * routes its focus, activation and context-menu events to the descriptor. Data rules come from the
 * view on each GetDataRules call, plus one rule exposing this panel's tree actions, so CreateTree
 * must have run before rules are requested. Both activation and context menus honour the
 * descriptor's GuardActions flag: activation asserts it is already guarded, while menu requests go
 * through the reentrancy guard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DevExpress.XtraTreeList.Painter;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.ExternalIntegration;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.ResultList;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Dispatcher;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionSystem.ActionList;
using JetBrains.Application.UI.ActionSystem.ActionsRevised;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.IDE;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.ActionSystem.ActionBar;
using JetBrains.UI.Controls.TreeListView;
using JetBrains.Util;
using TreeModel = JetBrains.Application.UI.TreeModels.TreeModel;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class TreeModelBrowserPanelWPF : TreeModelBrowserPanelImpl, IDataRuleProvider, ITreePanelActions
  {
    private readonly IActionBarManager myActionBarManager;
    /// <summary>
    /// Set by CreateTree; the members that use it without a check need CreateTree to have run
    /// first.
    /// </summary>
    private TreeModelPresentableViewWPF myTreeView;
    private readonly IWindowsHookManager myWindowsHookManager;

    public TreeModelBrowserPanelWPF(TreeModelBrowserDescriptorBase descriptor, IUIApplication environment, IActionBarManager actionBarManager, 
      IWindowsHookManager hookman)
      : base(descriptor, environment, actionBarManager)
    {
      myActionBarManager = actionBarManager;
      myWindowsHookManager = hookman;
    }

    [NotNull]
    public new TreeModelPresentableViewWPF TreeModelView
    {
      get { return myTreeView; }
    }

    protected sealed override void UpdateAllNodesPresentation()
    {
      myTreeView.UpdateAllNodesPresentation();
    }

    protected sealed override void ReplaceModel(TreeModel treeModel)
    {
      myTreeView.Model = treeModel;
    }

    /// <summary>
    /// Builds the view directly over the descriptor's model and sets its presenters and event
    /// handlers. CustomizeTreeView runs before the view is wrapped in a JetElementHost that is
    /// docked to fill the panel.
    /// </summary>
    protected override System.Windows.Forms.Control CreateTree()
    {
      myTreeView = CreateView();
      Assertion.Assert(myTreeView != null, "Browser should create a view");
      myTreeView.Presenter = GetPresenter();

      myTreeView.CustomPresenters.Add(typeof(JetBrains.Application.UI.TreeModels.TreeSection), new LargeSectionNodePresenter(Environment));
      myTreeView.CustomPresenters.Add(typeof(JetBrains.Application.UI.TreeModels.TreeSeparator), new SeparatorNodePresenter(Environment));

      myTreeView.FocusedNodeChanged +=
        (o, args) => OnFocusedNodeChanged(args);
      myTreeView.Navigate += NavigateNode;
      myTreeView.ContextMenuRequested += OnContextMenuRequested;
      CustomizeTreeView(myTreeView);
      var res = new JetBrains.UI.CrossFramework.JetElementHost(myTreeView) { Dock = System.Windows.Forms.DockStyle.Fill };
      return res;
    }

    /// <summary>
    /// Builds a fresh rule list on every call from the current view, so myTreeView must already
    /// exist.
    /// </summary>
    public IEnumerable<IDataRule> GetDataRules()
    {
      return AddRules(new List<IDataRule>());
    }

    private IEnumerable<IDataRule> AddRules(IList<IDataRule> rules)
    {
      // The view adds its own rules first, then this panel is registered as the TREE_ACTIONS
      // provider.
      return myTreeView.AddDataRules(rules).AddRule<ITreePanelActions>(
        "TreeModelBrowserPanelWPF", TreeModelBrowser.TREE_ACTIONS, this);
    }

    protected virtual void CustomizeTreeView(TreeModelPresentableViewWPF treeModelView)
    { }

    [NotNull]
    protected virtual TreeModelPresentableViewWPF CreateView()
    {
      // Subclasses may override this to supply another view; CreateTree asserts that the result is
      // not null.
      return new TreeModelPresentableViewWPF(Descriptor.Model, Descriptor, Environment, myActionBarManager.ActionManager, myWindowsHookManager);
    }

    public void ExpandAll()
    {
      TreeModelView.ExpandAll();
    }

    public void CollapseAll()
    {
      TreeModelView.CollapseAll();
    }

    public void FocusOn(JetBrains.Application.UI.TreeModels.TreeModelNode node)
    {
      TreeModelView.FocusOn(node);
    }

    /// <summary>
    /// Shows the descriptor's context menu at the request's location relative to the sender. A null
    /// or empty menu ID shows nothing.
    /// </summary>
    private void OnContextMenuRequested(TreeModelPresentableViewWPF tree, ContextMenuRequestArgs args)
    {
      // Copied into a local so the deferred action uses the same manager instance that passed the
      // null check.
      var actionBarManager = myActionBarManager;
      if (actionBarManager == null)
        return;

      var action = new Action(() =>
      {
        Environment.ShellLocks.ExecuteWithReadLock(() =>
        {
          var menuID = Descriptor.ContextMenuID;
          if (string.IsNullOrEmpty(menuID))
            return;
          actionBarManager.ShowPopupMenuInAvalonElement(myLifetime, Environment.Threading,
            myTreeView, menuID, args.LocationRelativeToSender);
        });
      });
      // Without GuardActions the menu is shown at once. Otherwise the reentrancy guard runs the
      // action now or queues it for later.
      if (!Descriptor.GuardActions)
        action();
      else
        Environment.Threading.ReentrancyGuard.ExecuteOrQueue("GuardedExecute", action);
    }

    /// <summary>
    /// Activation must carry a TreeModelNode. When actions are guarded, the caller must already be
    /// inside the reentrancy guard, because this handler only asserts that and does not enter the
    /// guard itself.
    /// </summary>
    private void NavigateNode(object sender, ItemActivatedArgs args)
    {
      var node = args.SourceObject as JetBrains.Application.UI.TreeModels.TreeModelNode;
      Assertion.Assert(node != null, "treeModelNode!=null");
      if (Descriptor.GuardActions)
      {
        Environment.Threading.ReentrancyGuard.AssertGuarded();
      }
      // Focus moves only when the modifiers are exactly Control; Ctrl+Shift, for example, gives
      // false.
      args.Handled = Navigate(node, args.ModifierKeys == ModifierKeys.Control);
    }

    protected virtual bool Navigate(JetBrains.Application.UI.TreeModels.TreeModelNode node, bool transferFocus)
    {
      return Descriptor.Navigate(node, myTreeView.WindowContextSource, transferFocus, TabOptions.Default);
    }

    protected override JetBrains.Application.UI.TreeModels.TreeModelNode SelectedModel()
    {
      // Delegates to the view's own selected model instead of a focused-node lookup.
      return myTreeView.SelectedModel;
    }
  }
}
