/*
 * Turns a selected row id from the call tree or the top-methods list into data rules that publish
 * the selection and its context. Each provider holds a view model and an IdMap that resolves
 * string ids to model nodes. GetDataRules is an iterator, so it does no work, not even logging,
 * until the caller enumerates it. Tree-level rules come first and do not need the id to resolve.
 * Node-level rules follow only when the id maps to a node. TreeNode bundles a call-tree view model
 * node with its UI state.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Metadata;
using JetBrains.Common.Util.Shell.Actions;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.CallTree;
using JetBrains.DotTrace.DataStructures.CallTree.Backend;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.ViewModelSharedInterfaces;
using JetBrains.DotTrace.Features.TopMethods;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.CallTree
{
  public static class DotTraceDataRulesEx
  {
    /// <summary>
    /// Returns null for a null or empty collection, and the only element for one element. For
    /// example, {"n1"} gives "n1", while {"n1","n2"} makes Single throw InvalidOperationException,
    /// so callers must allow at most one selected id.
    /// </summary>
    public static string ToSingleNodeId([CanBeNull] this IReadOnlyCollection<string> nodeIds)
    {
      return nodeIds.IsNullOrEmpty() ? null : nodeIds.Single();
    }
  }

  public class CurrentCallTreeDataRuleProvider
  {
    private readonly ICallTree myCallTree;
    private readonly IdMap<ICallTreeNodeViewModel> myIdMap;

    public CurrentCallTreeDataRuleProvider(Lifetime lifetime, ICallTree callTree, IdMap<ICallTreeNodeViewModel> idMap)
    {
      ourLogger.Trace($".ctor callTree@{callTree.GetHashCode()} map@{idMap.GetHashCode()}");
      myCallTree = callTree;
      myIdMap = idMap;
    }

    /// <summary>
    /// With no single id the enumeration yields nothing at all.
    /// </summary>
    public IEnumerable<IDataRule> GetDataRules([CanBeNull] List<string> nodeIds)
    {
      var nodeId = nodeIds.ToSingleNodeId();
      ourLogger.Trace($"GetDataRules callTree@{myCallTree.GetHashCode()} nodeId:{nodeId}");
      if (nodeId == null) yield break;
      
      // These rules give the tree facade, its root prefix and the backtrace flag, and they are
      // yielded even when the id below does not resolve.
      if (myCallTree != null)
      {
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.CallTreeModelFacade, (ICallTreeFacade) myCallTree);
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.CallTreePathForMerging, myCallTree.RootPrefix);
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.IsBacktrace, myCallTree.IsBacktrace);
      }

      // In the call tree this flag is always false; the top-methods provider sets it from its
      // model.
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.TopMethodsCalculatedForSelection, false);

      // An unknown id ends the enumeration after the tree-level rules and the flag above.
      if (!myIdMap.TryGetNode(nodeId, out var modelNode)) yield break;
      
      ourLogger.Trace($"GetDataRules callTree@{myCallTree.GetHashCode()} nodeId:{nodeId} modelNode:{modelNode}");
      
      // SelectedFuid is typed as StructWrapper<FunctionUIDm>, so the Fuid is converted with
      // ToNullable before it is wrapped.
      yield return DefaultDataRules.CreateDataRule<StructWrapper<FunctionUIDm>>(CallTreeDataConstants.SelectedFuid, modelNode.Fuid.ToNullable());
      // The folding-modifier rule is yielded only when ForNode returns a modifier for this node.
      var nodeFoldingModifier = NodeFoldingModifier.ForNode(modelNode);
      if (nodeFoldingModifier != null)
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.SelectedNodeFoldingModifier, nodeFoldingModifier);
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.SelectedMethodName, modelNode.NamePair);
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.TreeSelectedNode, modelNode);
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.IsPrefixNode, modelNode.IsPrefixNode);
    }

    private static readonly ILogger ourLogger = Logger.GetLogger<CurrentCallTreeDataRuleProvider>();
  }

  public class CurrentTopMethodsDataRuleProvider
  {
    private readonly ITopMethodsModel myModel;
    private readonly IdMap<MethodsListItemModel> myIdMap;

    public CurrentTopMethodsDataRuleProvider(ITopMethodsModel model, IdMap<MethodsListItemModel> idMap)
    {
      ourLogger.Trace($".ctor topMethods@{model.GetHashCode()} map@{idMap.GetHashCode()}");
      myModel = model;
      myIdMap = idMap;
    }

    /// <summary>
    /// This follows the same id flow as the call-tree provider, with one difference. The rules
    /// below are built from lambdas, so they read the model's properties when a rule is evaluated,
    /// not when it is yielded.
    /// </summary>
    public IEnumerable<IDataRule> GetDataRules([CanBeNull] List<string> nodeIds)
    {
      var nodeId = nodeIds.ToSingleNodeId();
      ourLogger.Trace("GetDataRules nodeId:" + nodeId);
      if (nodeId == null) yield break;
      
      if (myModel != null)
      {
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.TopMethodsCalculatedForSelection, _ => myModel.AreCalculatedForSelection.Value);
        // When system functions are shown, hotspots use Inclusive payload; otherwise they use
        // Exclusive.
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.HotspotMode, _ => myModel.AreSystemFunctionsShown.Value ? PayloadMode.Inclusive : PayloadMode.Exclusive);
        yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.CallTreePathForMerging, _ => myModel.CallTreePrefix.Value);
      }

      if (!myIdMap.TryGetNode(nodeId, out var modelNode)) yield break;
      
      ourLogger.Trace($"GetDataRules nodeId:{nodeId} modelNode:{modelNode}");
      
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.SelectedFuid, modelNode.Fuid);
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.SelectedMethodName, modelNode.NamePair);
      // Top-methods items are never prefix nodes, so this is always false.
      yield return DefaultDataRules.CreateDataRule(CallTreeDataConstants.IsPrefixNode, false);
    }

    private static readonly ILogger ourLogger = Logger.GetLogger<CurrentTopMethodsDataRuleProvider>();
  }

  public class TreeNode
  {
    public ICallTreeNodeViewModel ModelNode { get; }
    public IProperty<bool> Selected { get; }
    public SimpleSignal DoubleClick { get; }
    public IProperty<bool> Expanded { get; }

    public IListEvents<object> Children { get; }

    /// <summary>
    /// Selected and Expanded may be null. When they are present, they get the model node's
    /// IsSelected and IsExpanded values once here, and this constructor sets up no further syncing.
    /// </summary>
    public TreeNode(ICallTreeNodeViewModel modelNode, IProperty<bool> selected,SimpleSignal doubleClick,
      IProperty<bool> expanded, IListEvents<object> children)
    {
      ModelNode = modelNode;
      Selected = selected;
      DoubleClick = doubleClick;
      if (Selected != null) Selected.Value = ModelNode.IsSelected;
      Expanded = expanded;
      if (Expanded != null) Expanded.Value = ModelNode.IsExpanded;
      Children = children;
    }
  }

  public class LoadingNodeModel
  {
  }
}
