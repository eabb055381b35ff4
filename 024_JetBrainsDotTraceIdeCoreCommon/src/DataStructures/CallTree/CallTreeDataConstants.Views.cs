/*
 * Declares the keys under which call-tree views publish their state into a data context, so that
 * other components can look it up by key. The state covered is the call-tree facade, a path used
 * for merging, the selected node and its method name and folding modifier, and several flags and a
 * payload mode. Each key pairs a string name with the value type that is stored under it.
 */
using JetBrains.Application.DataContext;
using JetBrains.DotTrace.DataStructures.CallTree.Backend;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.Util;

namespace JetBrains.DotTrace.DataStructures.CallTree
{
  public static partial class CallTreeDataConstants
  {
    public static readonly DataConstant<ICallTreeFacade> CallTreeModelFacade = new DataConstant<ICallTreeFacade>("CallTree.ModelFacade");
    public static readonly DataConstant<CallTreePath> CallTreePathForMerging = new DataConstant<CallTreePath>("CallTree.PathForMerging");
    /// <summary>
    /// Flags and the payload mode are stored inside StructWrapper rather than as bare values, so a
    /// reader must unwrap the value it gets back.
    /// </summary>
    public static readonly DataConstant<StructWrapper<bool>> IsBacktrace = new DataConstant<StructWrapper<bool>>("CallTree.IsBacktrace");
    public static readonly DataConstant<StructWrapper<bool>> TopMethodsCalculatedForSelection = new DataConstant<StructWrapper<bool>>("CallTree.TopMethodsCalculatedForSelection");
    public static readonly DataConstant<NodeFoldingModifier> SelectedNodeFoldingModifier = new DataConstant<NodeFoldingModifier>("CallTree.SelectedNodeFoldingModifier");
    public static readonly DataConstant<NamePair> SelectedMethodName = new DataConstant<NamePair>("CallTree.SelectedMethodName");
    public static readonly DataConstant<ICallTreeNodeViewModel> TreeSelectedNode = new DataConstant<ICallTreeNodeViewModel>("CallTree.TreeSelectedNode");
    public static readonly DataConstant<StructWrapper<bool>> IsPrefixNode = new DataConstant<StructWrapper<bool>>("CallTree.IsPrefixNode");
    public static readonly DataConstant<StructWrapper<PayloadMode>> HotspotMode = new DataConstant<StructWrapper<PayloadMode>>("CallTree.HotspotMode");
  }
}
