/*
 * Hosts a WinForms tree view of a tree model inside a browser panel and connects the view's focus,
 * navigate and context-menu events back to the descriptor. An injected factory builds the view
 * when the base class asks for the tree control. The constructor registers data rules that expose
 * the descriptor, the view, the panel and the nodes under the mouse or in the selection. Those
 * rules read myTreeView when queried, so the node rules yield null until CreateTree has run. Next
 * and previous occurrence commands walk the view's nodes, skip nodes the descriptor rejects, and
 * navigate under a read lock. Several members dereference myTreeView directly and need CreateTree
 * to have run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Painter;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.ExternalIntegration;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.ResultList;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Dispatcher;
using JetBrains.Application.UI.ActionSystem;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionSystem.ActionList;
using JetBrains.Application.UI.ActionSystem.ActionsRevised;
using JetBrains.Application.UI.ActionSystem.Text;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.IDE;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Platform.UIInteractive.Ide.ResultList;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.ActionSystem.ActionBar;
using JetBrains.Util;
using JetBrains.Util.Extension;
using JetBrains.Util.Logging;
using JetBrains.Util.Special;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class TreeModelBrowserPanel : TreeModelBrowserPanelImpl, IDataRuleProvider, ITreePanelActions, IResultListHandler,
    ITreeViewCellPresentationsProvider
  {
    /// <summary>
    /// Builds the view from the panel and the model; it is called only through CreateView, whose
    /// assertion rejects a null result.
    /// </summary>
    private readonly Func<TreeModelBrowserPanel, JetBrains.Application.UI.TreeModels.TreeModel, TreeModelPresentableView>
      myTreeFactory;

    private readonly IList<IDataRule> myDataRules;
    /// <summary>
    /// Set by CreateTree and null before it; the TREE_MODEL_VIEW_NODES and TREE_MODEL_NODES rules
    /// check for that null.
    /// </summary>
    private TreeModelPresentableView myTreeView;
    /// <summary>
    /// Kept on the panel so a scheme assigned before the view exists is still applied when
    /// CreateTree copies it onto the view.
    /// </summary>
    private TreeModelViewColorScheme myTreeViewColorScheme;
    [CanBeNull] private readonly IActionBarManager myActionBarManager;
    private readonly UIResultListPublisherAutomation myResultListPublisherAutomation;

    protected TreeModelBrowserPanel([NotNull] Func<TreeModelBrowserPanel, JetBrains.Application.UI.TreeModels.TreeModel, TreeModelPresentableView> treeFactory,
      [NotNull] TreeModelBrowserDescriptorBase descriptor, [NotNull] IUIApplication environment,
      [CanBeNull] IActionBarManager actionBarManager, [NotNull] ResultListManager resultListManager,
      [NotNull] IWindowsHookManager hookman)
      : base(descriptor, environment, actionBarManager)
    {
      myActionBarManager = actionBarManager;
      myTreeFactory = treeFactory;
      // Publishes this panel as a result list bound to the panel lifetime; NavigateNode fires its
      // ItemExecuted signal on each navigation.
      myResultListPublisherAutomation = new UIResultListPublisherAutomation(myLifetime, resultListManager, this);
      UIResultListPublisherBehavior.BindToWinForms(myLifetime, myResultListPublisherAutomation, this, hookman, environment);
      // Every rule is registered under the same name. The lambdas read myTreeView when the data is
      // requested, not at construction, because the view is only created later in CreateTree.
      myDataRules = DataRules
        .AddRule<ITreeViewController>("InTreeModelBrowserPanel", TreeModelBrowser.TREE_MODEL_DESCRIPTOR, Descriptor)
        .AddRule("InTreeModelBrowserPanel", TreeModelBrowserX.TREE_MODEL_VIEW, ctx => myTreeView)
        .AddRule<ITreePanelActions>("InTreeModelBrowserPanel", TreeModelBrowser.TREE_ACTIONS, this)
        .AddRule<IResultListHandler>("InTreeModelBrowserPanel", TreeModelBrowser.NAVIGATE_OCCURRENCE_PROVIDER, this)
        .AddRule("InTreeModelBrowserPanel", TreeModelBrowserX.TREE_MODEL_VIEW_NODES, ctx => myTreeView == null ? null : GetViewNodes(ctx))
        .AddRule("InTreeModelBrowserPanel", TreeModelBrowser.TREE_MODEL_NODES, 
            ctx =>myTreeView==null?null:GetViewNodes(ctx).Select(viewNode => viewNode.ToModel()).ToList())
        .AddRule<ITreeViewCellPresentationsProvider>("InTreeModelBrowserPanel",
          TreeModelBrowser.TREE_VIEW_CELL_PRESENTATIONS_PROVIDER, this);
    }
    /// <summary>
    /// Reuses the descriptor's automation control when it already wraps a WinForms
    /// TreeModelPresentableView. Otherwise it asks the shell's automation view registry to build a
    /// WinForms view for that automation, tied to the panel lifetime.
    /// </summary>
    static TreeModelPresentableView CreatePresentableView(TreeModelBrowserDescriptor descriptor, TreeModelBrowserPanel panel, JetBrains.Application.UI.TreeModels.TreeModel model)
    {
      var automation = descriptor.CreateViewAutomation(model);
      if (automation is EitherControlAutomation &&
          ((EitherControlAutomation) automation).EitherControl.IsWinForms &&
          ((EitherControlAutomation) automation).EitherControl.Control is TreeModelPresentableView)
        return (TreeModelPresentableView) ((EitherControlAutomation) automation).EitherControl.Control;

      var registry = Shell.Instance.GetComponent<IAutomationViewsRegistry>();
      return registry.CreateViewBy<TreeModelPresentableView>(panel.myLifetime, automation, ViewKind.WinForms);
    }
    [NotNull]
    public new TreeModelView TreeModelView
    {
      get { return myTreeView; }
    }

    protected IList<IDataRule> Rules
    {
      get { return myDataRules; }
    }

    public new TreeModelViewColorScheme TreeModelViewColorScheme
    {
      get { return myTreeViewColorScheme; }
      set
      {
        myTreeViewColorScheme = value;
        // Before CreateTree the view is null, so only the field changes; CreateTree applies the
        // stored scheme later.
        if (TreeModelView != null)
          TreeModelView.ColorScheme = value;
      }
    }

    /// <summary>
    /// Requires CreateTree to have run, because myTreeView is dereferenced without a check.
    /// </summary>
    protected sealed override void UpdateAllNodesPresentation()
    {
      myTreeView.UpdateAllNodesPresentation();
    }

    /// <summary>
    /// Swaps the model on the existing view instead of rebuilding the control, so it also needs
    /// CreateTree to have run first.
    /// </summary>
    protected sealed override void ReplaceModel(JetBrains.Application.UI.TreeModels.TreeModel treeModel)
    {
      myTreeView.Model = treeModel;
    }

    /// <summary>
    /// Builds and wires the view with controller, presenter, node presenters, layout, events and
    /// color scheme. CustomizeTreeView runs last, so subclasses receive the fully configured view.
    /// </summary>
    protected override System.Windows.Forms.Control CreateTree()
    {
      myTreeView = CreateView(TreeModel);
      Assertion.Assert(myTreeView != null, "Browser should create a view");
      myTreeView.Controller = Descriptor;
      myTreeView.Presenter = GetPresenter();
      // Section and separator nodes get their own presenters instead of the general presenter from
      // GetPresenter.
      myTreeView.CustomPresenters.Add(typeof(JetBrains.Application.UI.TreeModels.TreeSection), new LargeSectionNodePresenter(Environment));
      myTreeView.CustomPresenters.Add(typeof(JetBrains.Application.UI.TreeModels.TreeSeparator), new SeparatorNodePresenter(Environment));
      myTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      myTreeView.MinimumRowHeight = 16;
      myTreeView.BorderStyle = BorderStyles.NoBorder;
      Margin = new System.Windows.Forms.Padding(0);
      Padding = new System.Windows.Forms.Padding(0);
      myTreeView.FocusedNodeChanged +=
        (o, args) => OnFocusedNodeChanged(args);

      myTreeView.Navigate += NavigateNode;
      myTreeView.ContextMenuRequested += OnContextMenuRequested;
      myTreeView.ColorScheme = TreeModelViewColorScheme;

      CustomizeTreeView(myTreeView);
      return myTreeView;
    }

    protected virtual void CustomizeTreeView(TreeModelPresentableView treeModelView) { }

    [NotNull]
    protected virtual TreeModelPresentableView CreateView([NotNull] JetBrains.Application.UI.TreeModels.TreeModel model)
    {
      var view = myTreeFactory(this, model);
      Assertion.Assert(view != null, "Factory should create a view");
      return view;
    }

    /// <summary>
    /// Fires the result-list execution signal, then navigates inside the reentrancy guard when the
    /// view's controller asks for guarded actions. The navigation result marks the event as
    /// handled.
    /// </summary>
    private void NavigateNode(object sender, TreeModelView.TreeModelViewNavigateEventArgs e)
    {
      myResultListPublisherAutomation.ItemExecuted.Fire();
      e.Handled = e.ViewNode.TreeModelView.Controller.GuardActions ?
        NavigateGuarded(e.ViewNode.ToModel(), e.TransferFocus) :
        Navigate(e.ViewNode.ToModel(), e.TransferFocus);
    }

    /// <summary>
    /// Hook that runs inside the read lock just before each next or previous move.
    /// </summary>
    protected virtual void BeforeMovePrevNext()
    {
    }

    /// <summary>
    /// Returns null, meaning no action, when there is no node or no accepted node ahead. Otherwise
    /// it returns a deferred action that runs under a read lock, moves focus to the next accepted
    /// node and may navigate to it. The captured viewNode is reassigned when the action runs.
    /// </summary>
    Action IResultListHandler.GoToNextLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation)
    {
      var viewNode = myTreeView.FocusedNode ?? myTreeView.FirstNode;
      if (viewNode == null || !GoToNextLocation_CanGo(viewNode))
        return null;

      return () => context.GetComponent<IShellLocks>().ExecuteWithReadLock(() =>
      {
        BeforeMovePrevNext();
        viewNode = GetNextNode(viewNode);
        if (viewNode == null)
          return;
        myTreeView.FocusedNode = viewNode;
        // Navigation is skipped only when the panel contains focus and the preview is visible; in
        // every other case the location opens with TabOptions.PreserveOld.
        if (!ContainsFocus || !PreviewVisible)
          Navigate(viewNode.ToModel(), true, TabOptions.PreserveOld);
      });
    }

    /// <summary>
    /// Walks depth-first forward from viewNode without testing the start node itself, and stops at
    /// the first node the descriptor accepts. A node that reports children but has no child nodes
    /// in Nodes returns true at once, without an acceptance check.
    /// </summary>
    private bool GoToNextLocation_CanGo(TreeModelViewNode viewNode)
    {
      do
      {
        if (viewNode.HasChildren)
        {
          if (viewNode.Nodes.Count == 0)
            return true;
          viewNode = (TreeModelViewNode)viewNode.FirstNode;
          continue;
        }

        // Climbs until some ancestor has a next sibling. If the climb runs past the root to null,
        // the loop ends and the method returns false. For example, from the last leaf of the last
        // top-level node it climbs to null.
        while (viewNode != null && viewNode.NextNode == null)
          viewNode = (TreeModelViewNode)viewNode.ParentNode;
        if (viewNode != null)
          viewNode = (TreeModelViewNode)viewNode.NextNode;

      } while (viewNode != null && !AcceptOccurrence(viewNode));

      return viewNode != null;
    }

    Action IResultListHandler.GoToPrevLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation)
    {
      var viewNode = myTreeView.FocusedNode ?? myTreeView.FirstNode;
      if (viewNode == null || !GoToPrevLocation_CanGo(viewNode))
        return null;

      return () => context.GetComponent<IShellLocks>().ExecuteWithReadLock(() =>
      {
        BeforeMovePrevNext();
        viewNode = GetPrevNode(viewNode);
        if (viewNode == null)
          return;
        myTreeView.FocusedNode = viewNode;
        if (!ContainsFocus || !PreviewVisible)
          Navigate(viewNode.ToModel(), true, TabOptions.PreserveOld);
      });
    }

    /// <summary>
    /// Mirrors the forward walk. It goes to the previous sibling and then that sibling's deepest
    /// last descendant, or to the parent when there is no previous sibling, so a parent is tested
    /// after its children. A node with children but an empty Nodes list again returns true at once.
    /// </summary>
    private bool GoToPrevLocation_CanGo(TreeModelViewNode viewNode)
    {
      do
      {
        if (viewNode.PrevNode == null)
          viewNode = (TreeModelViewNode)viewNode.ParentNode;
        else
        {
          viewNode = (TreeModelViewNode)viewNode.PrevNode;
          while (viewNode.HasChildren)
          {
            if (viewNode.Nodes.Count == 0)
              return true;
            viewNode = (TreeModelViewNode)viewNode.LastNode;
          }
        }
      } while (viewNode != null && !AcceptOccurrence(viewNode));

      return viewNode != null;
    }

    /// <summary>
    /// If TryExecute does not run the callback, handled stays false and the navigate event is
    /// reported as unhandled.
    /// </summary>
    private bool NavigateGuarded(JetBrains.Application.UI.TreeModels.TreeModelNode node, bool transferFocus)
    {
      var handled = false;
      Environment.Threading.ReentrancyGuard.TryExecute("TMV.OnNavigate",
        () => { handled = Navigate(node, transferFocus); });
      return handled;
    }

    protected virtual bool Navigate(JetBrains.Application.UI.TreeModels.TreeModelNode node, bool transferFocus, TabOptions options = TabOptions.Default)
    {
      return Descriptor.Navigate(node, myTreeView.GetWindowContext(), transferFocus, options);
    }

    /// <summary>
    /// IterateForward filters by AcceptOccurrence. The comparison drops the start node, so the
    /// result is the next accepted node, or null when there is none.
    /// </summary>
    private TreeModelViewNode GetNextNode(TreeModelViewNode viewNode)
    {
      var iterateForward = myTreeView.IterateForward(AcceptOccurrence, viewNode);
      return iterateForward.FirstOrDefault(currentViewNode => currentViewNode != viewNode);
    }

    /// <summary>
    /// The descriptor decides acceptance from the model node's DataValue; the next and previous
    /// walks and iterations all use this test.
    /// </summary>
    private bool AcceptOccurrence(TreeModelViewNode viewNode)
    {
      return Descriptor.AcceptOccurrence(viewNode.ToModel().DataValue);
    }

    private TreeModelViewNode GetPrevNode(TreeModelViewNode node)
    {
      var iterateBackwards = myTreeView.IterateBackwards(AcceptOccurrence, node);
      return iterateBackwards.FirstOrDefault(currentViewNode => currentViewNode != node);
    }

    IEnumerable<IDataRule> IDataRuleProvider.GetDataRules()
    {
      return myDataRules;
    }

    /// <summary>
    /// When the context has a screen point, an unselected node under that point takes precedence.
    /// No node there gives an empty list, and an unselected node gives just that node. Otherwise,
    /// or when that node is already selected, the whole selection is returned with null entries
    /// dropped.
    /// </summary>
    private IList<TreeModelViewNode> GetViewNodes(IDataContext context)
    {
      var point = context.GetData(ApplicationDataConstants.ScreenPoint);
      if (point != null)
      {
        // Converts the screen point to a 96-DPI WinForms point, then to the tree's client
        // coordinates, before hit-testing.
        var node = myTreeView.PointToNode(myTreeView.PointToClient(point.Value.ToWinFormsPoint96()));
        if (node == null)
          return EmptyList<TreeModelViewNode>.InstanceList;
        if (!node.Selected)
          return new[] { node };
      }

      var viewNodes = new List<TreeModelViewNode>();
      foreach (TreeModelViewNode viewNode in myTreeView.Selection)
      {
        if (viewNode != null)
          viewNodes.Add(viewNode);
        else if (Environment.IsInternalMode)
          Logger.Fail("GetViewNodes: Null node in selection");
      }

      return viewNodes;
    }

    /// <summary>
    /// Without an action bar manager no menu is shown. A mouse request uses the clicked node,
    /// focusing it if it is not selected, and places the menu at the click. A keyboard request uses
    /// the focused node.
    /// </summary>
    private void OnContextMenuRequested(object sender, ContextMenuEventArgs e)
    {
      if (myActionBarManager == null)
        return;

      Point menuPosition;
      if (e.MouseEvent)
      {
        var node = myTreeView.PointToNode(e.Location);
        if (node == null)
          return;
        if (!node.Selected)
          myTreeView.FocusedNode = node;
        menuPosition = e.Location;
      }
      else
      {
        var node = myTreeView.FocusedNode;
        if (node == null)
          return;
        // Falls back to the panel bounds when the view reports no bounds for the node.
        var rect = myTreeView.GetNodeBounds(node) ?? Bounds;
        // Places the menu at the bottom-left of the rectangle; bounds at (10, 40) with height 18
        // give (10, 58).
        menuPosition = rect.Location + new Size(0, rect.Height);
      }

      // The menu ID is read and the menu is shown under a read lock, which may be queued instead
      // of run at once. A null or empty ID shows nothing.
      Environment.ShellLocks.ExecuteOrQueueReadLock("OnContextMenuRequested", () =>
      {
        var menuID = Descriptor.ContextMenuID;
        if (string.IsNullOrEmpty(menuID))
          return;
        myActionBarManager.ShowPopupMenuInWinFormsControl(myLifetime, Environment.Threading,
          myTreeView, myTreeView, menuID, menuPosition);
      });
    }

    public void ExpandAll()
    {
      TreeModelView.ExpandAll();
    }

    public void CollapseAll()
    {
      TreeModelView.CollapseAll();
    }

    /// <summary>
    /// A null node is ignored; otherwise the view node returned by EnsureModelToView receives
    /// focus.
    /// </summary>
    public void FocusOn(JetBrains.Application.UI.TreeModels.TreeModelNode node)
    {
      if (node != null)
        TreeModelView.FocusedNode = TreeModelView.EnsureModelToView(node);
    }

    public bool HasActiveViewEditor()
    {
      return TreeModelView.ActiveEditor != null;
    }

    protected override JetBrains.Application.UI.TreeModels.TreeModelNode SelectedModel()
    {
      // Returns null when no node is focused.
      return myTreeView.FocusedNode.IfNotNull(a => a.ToModel());
    }

    /// <summary>
    /// Renders the node with the panel's presenter as if it were expanded, unselected and
    /// unfocused, which yields exactly one presentation item.
    /// </summary>
    public IPresentableItem[] GetCellPresentations(JetBrains.Application.UI.TreeModels.TreeModelNode treeModelNode)
    {
      var item = new PresentableItem();
      myTreeView.Presenter.UpdateItem(treeModelNode, item,
        new PresentationState { Expanded = true, Selected = false, Focused = false });
      return new[] { item };
    }
  }
}
