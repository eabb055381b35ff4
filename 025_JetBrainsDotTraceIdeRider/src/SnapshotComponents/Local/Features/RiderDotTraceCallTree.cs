/*
 * Builds the Rider call-tree panel as one control: a toolbar with back/forward navigation, a
 * backtraces toggle and optional aggregation checkboxes, a table header, and a lazily loaded tree
 * bound to the current call tree. For each call tree the container yields, ContentFactory clears
 * the node maps, registers data rules and subscribes to structure and selection changes, then
 * hands the root to the tree. Presenter builds a row for every view-model node, records it in
 * myNodesMap and myIdMap for the row's lifetime, and binds expansion, selection and double-click
 * back to the model. Structure update events are looked up in myNodesMap and applied to the
 * matching row's children by UpdateNode, so any node the provider reports on must currently be
 * presented.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Timeline.Framework.Interface.Theming;
using JetBrains.Common.UI.WPF.Theming;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.TreeStructure;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.CallTree.Backend;
using JetBrains.DotTrace.DataStructures.Navigation;
using JetBrains.DotTrace.DataStructures.resources.CallTree.ThemedIcons;
using JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.Actions.CallTree;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.CallTree;
using JetBrains.DotTrace.Features.Util;
using JetBrains.DotTrace.Ide.Rider.CallTree;
using JetBrains.DotTrace.Ide.Rider.Helpers;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Features.Actions;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Loader;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features
{
  [SnapshotComponent]
  public class RiderDotTraceCallTree
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<RiderDotTraceCallTree>();
    /// <summary>
    /// Builds the whole panel and stores it in Data; every subscription made here lives as long as
    /// the given lifetime, apart from the per-tree and per-row ones created inside the local
    /// functions.
    /// </summary>
    public RiderDotTraceCallTree(Lifetime lifetime, RiderActionGroupHost riderActionGroupHost, SnapshotDataRulesProvider snapshotDataRulesProvider, IconHostBase iconHost, IProviderContainer<ICallTree> callTreeContainer, INavigateToCode toCodeNavigation, IActionDefs actionDefs, CallTreePanelModel callTreePanelModel)
    {
      myIconHost = iconHost;

      // Elements are stacked in the order added: toolbar, header, then the tree, which takes the
      // remaining space.
      var mainGrid = BeControls.GetEmptyGrid();
      var toolbar = BeControls.GetEmptyGrid().InToolbar();
      // Both navigation buttons use the CallTreeContextMenu action id as their group, back first
      // and forward second.
      toolbar
        .AddItem(BeControls.GetActionButton(actionDefs.GetActionId<CallTreeContextMenu>(), actionDefs.GetActionId<CallTreeNavigateBackAction>()))
        .AddItem(BeControls.GetActionButton(actionDefs.GetActionId<CallTreeContextMenu>(), actionDefs.GetActionId<CallTreeNavigateForwardAction>()));

      var finalPresentationToggle = CreateBacktracesToggle(lifetime, callTreePanelModel);
      toolbar.AddItem(finalPresentationToggle);

      // The four providers are combined into one tuple, so the checkboxes are rebuilt on a change
      // to any of them; controls added here are tied to the lifetime passed with each value, not
      // to the panel lifetime.
      CombineEx.Combine(callTreePanelModel.AreContinuationsAvailable, callTreePanelModel.AreAwaitsAvailable, callTreePanelModel.ContinuationPayload, callTreePanelModel.AwaitsPayload, ValueTuple.Create)
        .SubscribeWithLifetimeSafe(lifetime,
          (checkBoxesLifetime, value) =>
          {
            var (areConts, areAwaits, contsPayload, awaitsPayload) = value;
            // Each checkbox is shown only when its own kind of aggregation is available and its
            // own payload is non-null.
            if (areConts || areAwaits)
              if (contsPayload != null || awaitsPayload != null)
              {
                // The outer conditions are implied by these inner ones; for example, with
                // continuations available with a payload and awaits unavailable, only the "+
                // Continuations" checkbox and its payload label are added.
                if (areConts && contsPayload != null)
                  AddAggregateCheckbox(toolbar, checkBoxesLifetime, callTreePanelModel.AggregateContinuations, "AggregateConts", "+ Continuations", contsPayload, v => callTreePanelModel.RootStack.ChangeAsyncContinuationAggregation(v));
                if (areAwaits && awaitsPayload != null)
                  AddAggregateCheckbox(toolbar, checkBoxesLifetime, callTreePanelModel.AggregateAwaits, "AggregateAwaits", "+ Awaits", awaitsPayload, v => callTreePanelModel.RootStack.ChangeAsyncAwaitsAggregation(v));
              }
          });

      mainGrid.AddElement(toolbar);
      // The header reacts to RootStack.IsBacktrace, the same value that drives the backtraces
      // toggle.
      var tableHeader = CommonParts.TableHeader(lifetime, DataProviders.Null<string>(), callTreePanelModel.RootStack.IsBacktrace, "Call Tree");
      mainGrid.AddElement(tableHeader);

      // The context menu is served by the backend under the "CallTreeContextMenu" id, the group
      // used for the navigation buttons.
      var treeConfiguration = new TreeConfiguration(true, true, false, true, false, false, new BeBackendContextMenu("CallTreeContextMenu"))
        .GetBeTreeConfiguration(false);
      var currentCallTree = callTreeContainer.Data.ToProperty(lifetime, "CurrentCallTree");

      // Called with a fresh lifetime for each call tree; everything subscribed or registered here
      // ends with that lifetime. A null tree yields no content.
      object? ContentFactory(Lifetime callTreeLifetime, ICallTree? ct)
      {
        if (ct == null)
          return null;

        // Drops rows and ids of the previous tree, so lookups by update and selection handlers
        // only find nodes of ct.
        myIdMap.Clear();
        myNodesMap.Clear();
        ILoggerEx.Trace(ourLogger, "StructureProvider updated");

        // The rule provider shares myIdMap, so the row ids assigned in Presenter resolve back to
        // view-model nodes; it is registered under BeControlId, the same id given to the tree
        // control.
        var contextCalculator = new CurrentCallTreeDataRuleProvider(callTreeLifetime, ct, myIdMap);
        snapshotDataRulesProvider.RegisterDataRuleProvider(callTreeLifetime, BeControlId, contextCalculator.GetDataRules);
        var structureProvider = ct.StructureProvider;
        structureProvider
          .ToUpdatedNodeProvider()
          .Subscribe(callTreeLifetime, updateEvent =>
          {
            ILoggerEx.Trace(ourLogger, "ToUpdatedNodeProvider r:{0}, old:{1}, new:{2}, idx:{3}", updateEvent.Node, updateEvent.OldChild, updateEvent.NewChild, updateEvent.Index);
            // The indexer throws KeyNotFoundException if the reported node has no live row, so the
            // provider may only report nodes that are presented.
            var treeNode = myNodesMap[updateEvent.Node];
            UpdateNode(treeNode, updateEvent.Node, updateEvent, structureProvider);
          });

        // Model-to-view selection; nodes without a row are ignored. Setting Selected fires
        // BindSelected, which returns early because the model already holds that value.
        ct.SelectedNode.SubscribeSafe(callTreeLifetime, selectedNode =>
        {
          ILoggerEx.Trace(ourLogger, "SelectedNode node:{0}", selectedNode);
          if (myNodesMap.TryGetValue(selectedNode, out var treeNode))
            treeNode.Selected.Value = true;
        });

        // The root becomes the tree's content and is itself passed to Presenter, which shows its
        // children directly.
        return ct.StructureProvider.Root;
      }

      // Called by the tree for each element, including LoadingNodeModel placeholders; returns the
      // controls for that row.
      List<BeControl> Presenter(Lifetime nodeLifetime, ICallTree? callTree, object? element, ListNodeProperties listProperties, TreeNodePropertiesWithChildren<object> treeProperties)
      {
        if (callTree == null)
          return new List<BeControl>();
        var structureProvider = callTree.StructureProvider;
        switch (element)
        {
          case LoadingNodeModel _:
          {
            return new List<BeControl> { BeControls.GetBeLabel("loading...") };
          }
          case ICallTreeNodeViewModel modelNode:
          {
            ILoggerEx.Trace(ourLogger, "CreateNode " + PrintNode(modelNode));

            // TreeNode wraps the row's Selected, Signal, Expanded and Children properties so later
            // changes to them reach the UI.
            var treeNode = new TreeNode(modelNode, listProperties.Selected, listProperties.Signal, treeProperties.Expanded, treeProperties.Children);
            var nodeId = PutNodeInMap(nodeLifetime, modelNode, treeNode);

            // A collapsed non-root node with children gets one LoadingNodeModel placeholder so the
            // row can be expanded; the real children arrive later through UpdateNode.
            if (!ReferenceEquals(modelNode, structureProvider.Root))
              if (structureProvider.HasChildren(modelNode))
                if (!modelNode.IsExpanded)
                  treeNode.Children.Add(new LoadingNodeModel());

            // Cases: the root always shows its real children; an expanded node with children shows
            // them; a node without children gets none.
            if (ReferenceEquals(modelNode, structureProvider.Root)
                || structureProvider.HasChildren(modelNode) && modelNode.IsExpanded)
              treeNode.Children.AddRange(structureProvider.GetChildren(modelNode));

            // These bindings end with nodeLifetime, when the row is discarded.
            BindExpanded(nodeLifetime, treeNode, structureProvider, modelNode);
            BindSelected(nodeLifetime, treeNode, structureProvider, modelNode);
            BindDoubleClick(nodeLifetime, treeNode, toCodeNavigation, modelNode);

            var grid = BuildNodeGrid(nodeLifetime, modelNode);

            // The id is assigned only after the row is mapped and bound.
            listProperties.Id.Value = nodeId;
            return new List<BeControl> { grid };

          }

          default:
            // Any element other than a placeholder or a call-tree node is rejected.
            throw new ArgumentException(nameof(element));
        }

      }

      // BeControlId ties this tree to the data rules registered in ContentFactory.
      var treeGrid = currentCallTree.GetBeTree(lifetime, ContentFactory, Presenter, treeConfiguration, BeControlId);
      // ProgressSource may be null; the progress indicator then receives a null source.
      var progressModel = callTreePanelModel.ProgressSource?.CreateProgressModel();
      // Shown while the tree has no rows.
      treeGrid.EmptyText.Value = "Loading...".ToModelRichText();
      mainGrid.AddElement(treeGrid.WithIndefiniteProgress(lifetime, progressModel?.DeferredInProgress), BeSizingType.Fill);
      Data = mainGrid;
    }

    /// <summary>
    /// Maps each presented view-model node to its row; entries are added and removed by
    /// PutNodeInMap and cleared when a new call tree arrives.
    /// </summary>
    [NotNull]
    private readonly IDictionary<ICallTreeNodeViewModel, TreeNode> myNodesMap = new Dictionary<ICallTreeNodeViewModel, TreeNode>();

    /// <summary>
    /// Row ids for presented nodes, also read by the data rule provider created in ContentFactory.
    /// </summary>
    [NotNull]
    private readonly IdMap<ICallTreeNodeViewModel> myIdMap = new IdMap<ICallTreeNodeViewModel>();

    private readonly IconHostBase myIconHost;

    public BeControl Data { get; }
    public const string BeControlId = "DotTraceCallTree";

    private BeToggleButton CreateBacktracesToggle(Lifetime lifetime, CallTreePanelModel callTreePanelModel)
    {
      // The toggle is enabled only while backtraces exist, mirrors RootStack.IsBacktrace, and a
      // user change switches the root stack direction.
      var toggle = BeControls.GetIcon(DotTraceCoreThemedIcons.BackTraces.Id, myIconHost).GetToggleButton(lifetime, "Backtraces");

      callTreePanelModel.HasBacktraces.BindToRd(lifetime, toggle.Enabled);
      callTreePanelModel.RootStack.IsBacktrace.BindToRd(lifetime, toggle.IsChecked);
      toggle.IsChecked.Change.Advise(lifetime, v => callTreePanelModel.RootStack.ChangeDirection(v));
      return toggle;
    }

    /// <summary>
    /// Adds a checkbox seeded from aggregateState, whose changes call the given action, followed by
    /// the payload in parentheses in the payload colour; for payload X the label reads "(X)". Both
    /// items are removed with checkBoxesLifetime.
    /// </summary>
    private static void AddAggregateCheckbox(BeToolbar toolbar, Lifetime checkBoxesLifetime, IDataProvider<bool> aggregateState, string propertyId, string description, string payload, [NotNull] Action<bool> change)
    {
      var checkboxProperty = new Property<bool>(checkBoxesLifetime, propertyId);
      aggregateState.FlowIntoProperty(checkBoxesLifetime, checkboxProperty);
      var checkbox = checkboxProperty.GetBeCheckBox(checkBoxesLifetime, description);
      checkboxProperty.Change.Advise_HasNew(checkBoxesLifetime, v => change(v.New));
      toolbar.ToolbarItems.Add(checkBoxesLifetime, checkbox);

      var parts = new List<RichStringModel>();
      parts.AppendPlainText("(");
      parts.Add(new RichStringModel(payload, TimelineThemeColor.PayloadForeground.ToDualColor()));
      parts.AppendPlainText(")");
      toolbar.ToolbarItems.Add(checkBoxesLifetime, new RichTextModel(parts).GetBeRichText());
    }

    private static void BindDoubleClick(Lifetime nodeLifetime, TreeNode treeNode, INavigateToCode toCodeNavigation, ICallTreeNodeViewModel modelNode)
    {
      treeNode.DoubleClick.Advise(
        nodeLifetime,
        () =>
        {
          // Navigation is attempted only when the node's Fuid can be navigated to.
          if (toCodeNavigation.CanNavigate(modelNode.Fuid))
            toCodeNavigation.Navigate(modelNode.Fuid);
        });
    }

    [NotNull]
    private string PutNodeInMap(Lifetime nodeLifetime, [NotNull] ICallTreeNodeViewModel modelNode, TreeNode treeNode)
    {
      string nodeId = null;
      nodeLifetime.AddBracket(() =>
      {
        ILoggerEx.Trace(ourLogger, "NodesMap Add key:" + PrintNode(modelNode));
        myNodesMap.Add(modelNode, treeNode);
        nodeId = myIdMap.AddAndGenerateId(modelNode);
      }, () =>
      {
        ILoggerEx.Trace(ourLogger, "NodesMap Remove key:" + PrintNode(modelNode));
        myNodesMap.Remove(modelNode);
        myIdMap.RemoveByNode(modelNode);
      });
      return nodeId;
    }

    [Pure]
    [NotNull]
    private BeGrid BuildNodeGrid(Lifetime lifetime, [NotNull] ICallTreeNodeViewModel modelNode)
    {
      // Non-system nodes use an empty theme colour; strikethrough for IsStrokeOut is applied to
      // every text part.
      AbstractColor color = new ThemeColorId(ColorId.Empty);
      if (modelNode.IsSystem)
        color = TimelineThemeColor.SystemFrameForeground.ToDualColor();

      var style = modelNode.IsStrokeOut ? EffectStyle.Strikethrough : EffectStyle.None;
      var contentGrid = BeControls.GetAutoGrid(GridOrientation.Horizontal);

      // Fold buttons, when present, come before the text: system folding first, then recursive
      // folding.
      if (modelNode.IsSystemFoldable)
        contentGrid.AddElement(SystemFoldingToggleButton(lifetime, modelNode));

      if (modelNode.IsRecursiveFoldable)
        contentGrid.AddElement(RecursiveFoldingToggleButton(lifetime, modelNode));

      // Non-null only with ShowExcludedPayload; it then overrides the colour of the percent and of
      // the payload.
      DualColor excludedColor = null;
      if (modelNode.ShowExcludedPayload)
        excludedColor = TimelineThemeColor.PayloadWhenExcludedForeground.ToDualColor();

      // The row text reads: percent, short name, "•" payload, excluded payload in parentheses, "•"
      // full name, each optional part added only when its condition holds.
      var nameText = new RichTextModel(new List<RichStringModel>());
      var percent = modelNode.Percents;
      var percentClr = excludedColor ?? percent.ToDualColor();
      // The percent is bold and, unless excluded colouring applies, coloured from its own value.
      var percents = new RichStringModel($"{modelNode.Percents} %  ", percentClr, null, null, style, FontStyle.Bold);
      nameText.Parts.Add(percents);
      
      nameText.Parts.AppendFormattedText(modelNode.NamePair.ShortName, color, style);

      if (modelNode.FormattedPayload != null)
      {
        nameText.Parts.AppendPlainText(" • ", color, style);
        var dualColor = excludedColor ?? TimelineThemeColor.PayloadForeground.ToDualColor();
        var contextPart = new RichStringModel(modelNode.FormattedPayload.ToString(), dualColor, null, null, style, FontStyle.None);
        nameText.Parts.Add(contextPart);
      }

      if (modelNode.ShowExcludedPayload)
      {
        var excluded = TimelineThemeColor.PayloadForeground.ToDualColor();
        // Unlike the main payload, the excluded payload always uses the ordinary payload colour.
        var excludedPart = new RichStringModel($" ({modelNode.ExcludedPayload})", excluded, null, null, style, FontStyle.None);
        nameText.Parts.Add(excludedPart);
      }

      if (modelNode.NamePair.HasFullName)
      {
        nameText.Parts.AppendPlainText(" • ", color, style);
        nameText.Parts.AppendFormattedText(modelNode.NamePair.FullName, color, style);
      }

      contentGrid.AddElement(nameText.GetBeRichText());

      return contentGrid;
    }

    private BeControl PlaceholderIcon()
    {
      return myIconHost.Transform(CommonThemedIcons.TransparentNothing.Id).GetBeIcon();
    }

    private BeToggleButton RecursiveFoldingToggleButton([NotNull] Lifetime lifetime, [NotNull] ICallTreeNodeViewModel modelNode)
    {
      // The toggle writes IsRecursiveFolded to the model; its two icons show the foldable and
      // folded states.
      var isRecursiveFolded = BoolProperty(lifetime, "IsRecursiveFolded", modelNode, n => n.IsRecursiveFolded, (n, v) => n.IsRecursiveFolded = v);
      var foldableIcon = myIconHost.Transform(CallTreeThemedIcons.RecursionFoldable.Id);
      var foldedIcon = myIconHost.Transform(CallTreeThemedIcons.RecursionFolded.Id);
      var beToggleButton = isRecursiveFolded.GetBeIconToggleButton(lifetime, foldableIcon, foldedIcon);
      beToggleButton.UseLabelRenderer.Value = true;
      return beToggleButton;
    }

    private BeToggleButton SystemFoldingToggleButton([NotNull] Lifetime lifetime, [NotNull] ICallTreeNodeViewModel modelNode)
    {
      // Same pattern as the recursive button, bound to IsSystemFolded with fold and unfold icons.
      var isSystemFolded = BoolProperty(lifetime, "IsSystemFolded", modelNode, n => n.IsSystemFolded, (n, v) => n.IsSystemFolded = v);

      var foldingIcon = myIconHost.Transform(CallTreeThemedIcons.SystemFoldingFold.Id);
      var unfoldingIcon = myIconHost.Transform(CallTreeThemedIcons.SystemFoldingUnfold.Id);
      var beToggleButton = isSystemFolded.GetBeIconToggleButton(lifetime, foldingIcon, unfoldingIcon);
      beToggleButton.UseLabelRenderer.Value = true;

      return beToggleButton;
    }

    [NotNull]
    private static IProperty<bool> BoolProperty(Lifetime lifetime, [NotNull] string name, [NotNull] ICallTreeNodeViewModel modelNode,
      [NotNull] Func<ICallTreeNodeViewModel, bool> read, [NotNull] Action<ICallTreeNodeViewModel, bool> write)
    {
      // The property is seeded once from the model; SubscribeBoolProperty then writes its later
      // changes back.
      var property = new Property<bool>(lifetime, name, read(modelNode));
      SubscribeBoolProperty(lifetime, name, modelNode, read, write, property);
      return property;
    }

    private static void SubscribeBoolProperty(Lifetime lifetime, string name, ICallTreeNodeViewModel modelNode, Func<ICallTreeNodeViewModel, bool> read,
      Action<ICallTreeNodeViewModel, bool> write, IProperty<bool> property)
    {
      property.Change.Advise_HasNew(lifetime,
        newValue =>
        {
          // The setter runs only when the value differs from the model's, so pushing the model's
          // own value is a no-op.
          if (newValue.New == read(modelNode))
            return;
          ILoggerEx.Trace(ourLogger, $"{name}.Change {PrintNode(modelNode)}, newValue: {newValue.New}");
          write(modelNode, newValue.New);
        });
    }

    private static void BindSelected(Lifetime lifetime, [NotNull] TreeNode viewNode, [NotNull] ITreeListStructureProvider<ICallTreeNodeViewModel> structureProvider, [NotNull] ICallTreeNodeViewModel modelNode)
    {
      viewNode.Selected.Change.Advise_HasNew(lifetime, newValue =>
      {
        ILoggerEx.Trace(ourLogger, $"{nameof(ICallTreeNodeViewModel.IsSelected)}.Change {PrintNode(modelNode)}, newValue: {newValue.New}");
        // The root is never written to, and equal values are skipped so selection pushed from the
        // model does not echo back.
        if (ReferenceEquals(structureProvider.Root, modelNode) || modelNode.IsSelected == newValue.New)
          return;
        modelNode.IsSelected = newValue.New;
      });

    }
    private static void BindExpanded([NotNull] Lifetime lifetime, [NotNull] TreeNode viewNode, [NotNull] ITreeListStructureProvider<ICallTreeNodeViewModel> structureProvider, [NotNull] ICallTreeNodeViewModel modelNode)
    {
      viewNode.Expanded.Change.Advise_HasNew(lifetime,
        newValue =>
        {
          ILoggerEx.Trace(ourLogger, $"{nameof(ICallTreeNodeViewModel.IsExpanded)}.Change {PrintNode(modelNode)}, newValue: {newValue.New}");
          if (ReferenceEquals(structureProvider.Root, modelNode) || modelNode.IsExpanded == newValue.New)
            return;
          // Expansion goes through the structure provider instead of setting IsExpanded directly;
          // the root is skipped as in BindSelected.
          structureProvider.SetIsExpanded(modelNode, newValue.New);
        }
      );
    }

    private void UpdateNode([NotNull] TreeNode treeNode, [NotNull] ICallTreeNodeViewModel updatedNode, [NotNull] NodeUpdatedEventArgs<ICallTreeNodeViewModel> updateEvent, ITreeListStructureProvider<ICallTreeNodeViewModel> structureProvider)
    {
      // No old or new child means a full refresh: sync Expanded for non-root nodes, then replace
      // the children of the root or an expanded node; a collapsed node keeps its current children.
      if ((updateEvent.OldChild == null) && (updateEvent.NewChild == null))
      {
        ILoggerEx.Trace(ourLogger, "UpdateNode old = new = null " + PrintNode(updatedNode));
        if (!ReferenceEquals(updatedNode, structureProvider.Root) && treeNode.Expanded.Value != updatedNode.IsExpanded)
        {
          // Setting Expanded fires BindExpanded, which returns because the model already matches.
          treeNode.Expanded.Value = updatedNode.IsExpanded;
        }
        if (ReferenceEquals(updatedNode, structureProvider.Root) || updatedNode.IsExpanded)
        {
          treeNode.Children.Clear();
          treeNode.Children.AddRange(structureProvider.GetChildren(updatedNode));
        }
        return;
      }

      // With both children set this is a replacement: for Index 2, old A and new B, row 2 is
      // removed and B is inserted at 2.
      if (updateEvent.OldChild != null)
      {
        ILoggerEx.Trace(ourLogger, $"UpdateNode removing under {PrintNode(updatedNode)}, idx: {updateEvent.Index}");
        treeNode.Children.RemoveAt(updateEvent.Index);
      }

      if (updateEvent.NewChild != null)
      {
        ILoggerEx.Trace(ourLogger, $"UpdateNode adding under {PrintNode(updatedNode)}, new {PrintNode(updateEvent.NewChild)} idx: {updateEvent.Index}");
        treeNode.Children.Insert(updateEvent.Index, updateEvent.NewChild);
      }
    }

    [Pure]
    [CanBeNull]
    private static string PrintNode([CanBeNull] ICallTreeNodeViewModel node)
    {
      // Used only for trace messages; a null node prints as "null".
      if (node is null) return "null";
      return $"{node}, "
             + $"isExpanded: {node.IsExpanded}, "
             + $"isExpandable: {node.IsExpandable}, "
             + $"isSelected: {node.IsSelected}, "
             + $"isSysFolded: {node.IsSystemFolded}";
    }
  }
}
