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

  /// <summary>A named way of grouping the nodes of a tree.</summary>
  public abstract class TreeModelGrouping
  {
    protected TreeModelGrouping(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public override string ToString() => Name;
  }

  /// <summary>A named way of grouping the values of a tree.</summary>
  public class TreeModelGrouping<T> : TreeModelGrouping
  {
    public TreeModelGrouping(string name, params API.ITreeGroupProvider<T>[] groups) : base(name)
    {
      Groups = groups;
    }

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

    private readonly List<TreeModelGrouping> myGroupings = new List<TreeModelGrouping>();
    private TreeModelGrouping myActiveGrouping;

    protected TreeModelBrowserDescriptor(ISolution solution)
    {
      mySolution = solution;
      LifetimeDefinition = Lifetime.Define(solution.GetLifetime(), GetType().Name);
      myLifetime = LifetimeDefinition.Lifetime;
    }

    /// <summary>Ends the browser's lifetime when terminated.</summary>
    public LifetimeDefinition LifetimeDefinition { get; }

    public ISolution Solution => mySolution;

    /// <summary>The groupings the user chooses from.</summary>
    public IList<TreeModelGrouping> Groupings => myGroupings;

    /// <summary>The chosen grouping: at first the one at <see cref="DefaultGroupingIndex"/>, or null when there is none;
    /// choosing one commits the change.</summary>
    public TreeModelGrouping ActiveGrouping
    {
      get
      {
        if (myActiveGrouping == null && myGroupings.Count > 0)
        {
          var index = DefaultGroupingIndex;
          myActiveGrouping = myGroupings[index >= 0 && index < myGroupings.Count ? index : 0];
        }
        return myActiveGrouping;
      }
      set
      {
        myActiveGrouping = value;
        var index = myGroupings.IndexOf(value);
        if (index >= 0) DefaultGroupingIndex = index;
        GroupChangeCommitted(this, EventArgs.Empty);
      }
    }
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
  using System.Windows;
  using JetBrains.Application.Interop.NativeHook;
  using JetBrains.Application.UI.ActionSystem.ActionBar;
  using JetBrains.Application.UI.Components;
  using JetBrains.Application.UI.TreeModels;
  using JetBrains.IDE.ResultList;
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

  /// <summary>The WPF element of a tree browser, with check boxes when asked; it keeps each node's checked state. (A
  /// plain UIElement: the stand-in draws nothing.)</summary>
  public class TreeGridBrowserPanel : UIElement
  {
    private readonly Dictionary<TreeModelNode, bool?> myStates = new Dictionary<TreeModelNode, bool?>();

    public TreeGridBrowserPanel(TreeModelBrowserDescriptor descriptor, Lifetime lifetime)
    {
      Descriptor = descriptor;
      Lifetime = lifetime;
    }

    public TreeGridBrowserPanel(Lifetime lifetime, TreeModelBrowserDescriptor descriptor, IUIApplication environment, IActionBarManager actionBarManager,
      ResultListManager resultListManager, IWindowsHookManager windowsHookManager, IActionsAvailabilityService actionsAvailabilityService)
      : this(descriptor, lifetime)
    {
    }

    public TreeModelBrowserDescriptor Descriptor { get; }

    /// <summary>What the panel shows and navigates with: its descriptor.</summary>
    public TreeModelBrowserDescriptor Controller => Descriptor;

    public Lifetime Lifetime { get; }
    public TreeModel Model => Descriptor.Model;
    public bool IsCheckable { get; set; }

    /// <summary>The state of a node never checked or unchecked.</summary>
    public bool? DefaultCheckedState { get; set; } = false;

    public event EventHandler<NodeCheckedStateChangedEventArgs> CheckedStateChanged;

    public bool? GetCheckedState(TreeModelNode node) => myStates.TryGetValue(node, out var state) ? state : DefaultCheckedState;

    /// <summary>Navigates to the node's value (the host's double click).</summary>
    protected virtual bool Navigate(TreeModelNode node, bool transferFocus, JetBrains.IDE.TabOptions options = JetBrains.IDE.TabOptions.Default) =>
      Descriptor.Navigate(node, null, transferFocus, options);

    public void SetCheckedState(TreeModelNode node, bool? state)
    {
      myStates[node] = state;
      CheckedStateChanged?.Invoke(this, new NodeCheckedStateChangedEventArgs(node, state));
    }
  }
}
