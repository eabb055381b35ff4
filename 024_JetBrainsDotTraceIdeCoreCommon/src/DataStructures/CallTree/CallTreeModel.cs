using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.FormattedText;
using JetBrains.Common.Util.TreeStructure;
using JetBrains.Common.Util.Units;

namespace JetBrains.DotTrace.DataStructures.CallTree
{
  /// <summary>What the call tree's commands work on.</summary>
  public interface ICallTreeFacade
  {
  }

  /// <summary>A function's name, short (for the tree) and full (with its type), each as formatted text.</summary>
  public sealed class NamePair
  {
    public NamePair(FormattedText shortName, FormattedText fullName = null)
    {
      ShortName = shortName;
      FullName = fullName;
    }

    public FormattedText ShortName { get; }
    public FormattedText FullName { get; }
    public bool HasFullName => FullName != null;

    public override string ToString() => HasFullName ? FullName.ToString() : ShortName.ToString();
  }

  /// <summary>The path of functions from the call tree's root to a node; the views show and merge calls under it.</summary>
  public sealed class CallTreePath
  {
    public CallTreePath(params FunctionUIDm[] functions)
    {
      Functions = functions;
    }

    public FunctionUIDm[] Functions { get; }

    public override string ToString() => string.Join("/", System.Linq.Enumerable.Select(Functions, f => f.ToString()));
  }

  /// <summary>How the folding of a node can change: its system calls, its recursion.</summary>
  public sealed class NodeFoldingModifier
  {
    private NodeFoldingModifier(bool canFoldSystem, bool canFoldRecursion)
    {
      CanFoldSystem = canFoldSystem;
      CanFoldRecursion = canFoldRecursion;
    }

    public bool CanFoldSystem { get; }
    public bool CanFoldRecursion { get; }

    /// <summary>Null for a node that folds neither way.</summary>
    public static NodeFoldingModifier ForNode(Backend.ICallTreeNodeViewModel node) =>
      node.IsSystemFoldable || node.IsRecursiveFoldable ? new NodeFoldingModifier(node.IsSystemFoldable, node.IsRecursiveFoldable) : null;
  }
}

namespace JetBrains.DotTrace.DataStructures.CallTree.Backend
{
  /// <summary>A snapshot's call tree as a view shows it.</summary>
  public interface ICallTree : ICallTreeFacade
  {
    /// <summary>The path the tree's root stands for.</summary>
    CallTreePath RootPrefix { get; }

    /// <summary>Whether the tree shows backtraces (callers) rather than calls.</summary>
    bool IsBacktrace { get; }

    ITreeListStructureProvider<ICallTreeNodeViewModel> StructureProvider { get; }

    IDataProvider<ICallTreeNodeViewModel> SelectedNode { get; }
  }

  /// <summary>A node of a call tree as a view shows it: its function, share and payload, and its state in the view.</summary>
  public interface ICallTreeNodeViewModel
  {
    FunctionUIDm Fuid { get; }
    NamePair NamePair { get; }
    Percents Percents { get; }

    /// <summary>The node's payload (time, calls) as text; null when it has none.</summary>
    object FormattedPayload { get; }

    object ExcludedPayload { get; }
    bool ShowExcludedPayload { get; }
    bool IsPrefixNode { get; }
    bool IsSystem { get; }
    bool IsStrokeOut { get; }
    bool IsSystemFoldable { get; }
    bool IsRecursiveFoldable { get; }
    bool IsSystemFolded { get; set; }
    bool IsRecursiveFolded { get; set; }
    bool IsSelected { get; set; }
    bool IsExpanded { get; }
    bool IsExpandable { get; }
  }
}

namespace JetBrains.DotTrace.DataStructures.Other
{
  /// <summary>Which time of a function the hot spots count: with its callees or its own.</summary>
  public enum PayloadMode
  {
    Inclusive,
    Exclusive,
  }
}
