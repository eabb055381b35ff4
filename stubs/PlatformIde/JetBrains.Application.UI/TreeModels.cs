// Stand-in for the IDE platform's tree models and browsers (JetBrains.Application.UI.TreeModels(.API),
// .TreeBrowser, JetBrains.IDE.TreeBrowser, JetBrains.ReSharper.Feature.Services.Tree, the tree-grid browser panel):
// a tree of nodes holding values, groupings of it, the descriptor that fills a browser and the WPF panel that shows
// one. Plain: a tree model holds the nodes given to it; the panel keeps checked states; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Occurrences;

namespace JetBrains.Application.UI.TreeModels
{
  public class TreeModelNode
  {
    private readonly List<TreeModelNode> myChildren = new List<TreeModelNode>();

    public TreeModelNode(TreeModelNode parent, object dataValue)
    {
      Parent = parent;
      DataValue = dataValue;
      parent?.myChildren.Add(this);
    }

    public TreeModelNode Parent { get; }
    public object DataValue { get; }
    public IList<TreeModelNode> Children => myChildren.ToList();
  }

  public class TreeModel
  {
    public TreeModelNode Root { get; } = new TreeModelNode(null, null);
  }

  public static class TreeModelIteratorHelper
  {
    /// <summary>The nodes of the model under its root, depth first.</summary>
    public static IEnumerable<TreeModelNode> Enumerate(TreeModel model)
    {
      var pending = new Stack<TreeModelNode>(model.Root.Children.Reverse());
      while (pending.Count > 0)
      {
        var node = pending.Pop();
        yield return node;
        foreach (var child in node.Children.Reverse()) pending.Push(child);
      }
    }
  }

  /// <summary>A named way of grouping the values of a tree.</summary>
  public class TreeModelGrouping<T>
  {
    public TreeModelGrouping(string name, params API.ITreeGroupProvider<T>[] groups)
    {
      Name = name;
      Groups = groups;
    }

    public string Name { get; }
    public IList<API.ITreeGroupProvider<T>> Groups { get; }
  }

  public enum UpdateKind
  {
    Update,
    RebuildTree
  }
}

namespace JetBrains.Application.UI.TreeModels.API
{
  public interface ITreeGroupProvider<in T>
  {
  }
}

namespace JetBrains.IDE
{
  public enum TabOptions
  {
    Default,
    NewTab
  }
}

namespace JetBrains.IDE.TreeBrowser
{
  using JetBrains.Application.UI.TreeModels;

  /// <summary>What a tree browser shows: its model, groupings, action bar and navigation.</summary>
  public abstract class TreeModelBrowserDescriptor
  {
    protected readonly Lifetime myLifetime;
    protected readonly ISolution mySolution;

    protected TreeModelBrowserDescriptor(ISolution solution)
    {
      mySolution = solution;
      myLifetime = solution.GetLifetime();
    }

    public ISolution Solution => mySolution;
    public abstract TreeModel Model { get; }
    public virtual string ActionBarID => null;
    public virtual string ContextMenuID => null;
    protected virtual int DefaultGroupingIndex { get; set; }

    public virtual bool Navigate(TreeModelNode node, PopupWindowContextSource windowContext, bool transferFocus, TabOptions options = TabOptions.Default) => false;
    protected virtual bool Navigate(TreeModelNode node, bool transferFocus, TabOptions options = TabOptions.Default) => false;
    public virtual bool QuickSearchSupported => true;
    public virtual bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText) => false;
    protected virtual void GroupChangeCommitted(object sender, EventArgs e) { }

    /// <summary>Asks the browser to show the model again.</summary>
    public void RequestUpdate(UpdateKind kind) => Updated?.Invoke(kind);

    public event Action<UpdateKind> Updated;
  }
}

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  using JetBrains.Application.UI.TreeModels;
  using JetBrains.IDE.TreeBrowser;

  /// <summary>A section of an occurrence browser: its occurrences as a tree.</summary>
  public class OccurrenceSection
  {
    public OccurrenceSection(IEnumerable<IOccurrence> occurrences)
    {
      foreach (var occurrence in occurrences) new TreeModelNode(Model.Root, occurrence);
    }

    public TreeModel Model { get; } = new TreeModel();
  }

  /// <summary>A tree browser of occurrences.</summary>
  public abstract class OccurrenceBrowserDescriptor : TreeModelBrowserDescriptor
  {
    private readonly List<OccurrenceSection> mySections = new List<OccurrenceSection>();

    protected OccurrenceBrowserDescriptor(ISolution solution) : base(solution)
    {
    }

    public IList<OccurrenceSection> OccurrenceSections => mySections;

    public void SetResults(ICollection<IOccurrence> occurrences)
    {
      mySections.Clear();
      mySections.Add(new OccurrenceSection(occurrences));
    }
  }
}

namespace JetBrains.Application.UI.TreeBrowser
{
  public static class TreeModelBrowser
  {
    public static readonly DataConstant<object> TREE_MODEL_DESCRIPTOR = new DataConstant<object>("TREE_MODEL_DESCRIPTOR");
    public static readonly DataConstant<ICollection<JetBrains.Application.UI.TreeModels.TreeModelNode>> TREE_MODEL_NODES =
      new DataConstant<ICollection<JetBrains.Application.UI.TreeModels.TreeModelNode>>("TREE_MODEL_NODES");
  }
}

namespace JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser
{
  using JetBrains.Application.UI.TreeModels;
  using JetBrains.IDE.TreeBrowser;

  public class NodeCheckedStateChangedEventArgs : EventArgs
  {
    public NodeCheckedStateChangedEventArgs(TreeModelNode node, bool? state)
    {
      Node = node;
      State = state;
    }

    public TreeModelNode Node { get; }
    public bool? State { get; }
  }

  /// <summary>The WPF panel of a tree browser with check boxes; it keeps each node's checked state.</summary>
  public class TreeGridBrowserPanel : UserControl
  {
    private readonly Dictionary<TreeModelNode, bool?> myStates = new Dictionary<TreeModelNode, bool?>();

    public TreeGridBrowserPanel(TreeModelBrowserDescriptor descriptor, Lifetime lifetime)
    {
      Descriptor = descriptor;
      Lifetime = lifetime;
    }

    public TreeModelBrowserDescriptor Descriptor { get; }
    public Lifetime Lifetime { get; }
    public TreeModel Model => Descriptor.Model;

    public event EventHandler<NodeCheckedStateChangedEventArgs> NodeCheckedStateChanged;

    public bool? GetCheckedState(TreeModelNode node) => myStates.TryGetValue(node, out var state) ? state : false;

    /// <summary>Navigates to the node's value (the host's double click).</summary>
    protected virtual bool Navigate(TreeModelNode node, bool transferFocus, JetBrains.IDE.TabOptions options = JetBrains.IDE.TabOptions.Default) =>
      Descriptor.Navigate(node, null, transferFocus, options);

    public void SetCheckedState(TreeModelNode node, bool? state)
    {
      myStates[node] = state;
      NodeCheckedStateChanged?.Invoke(this, new NodeCheckedStateChangedEventArgs(node, state));
    }
  }
}
