// Stand-in for the IDE platform's occurrence browsers and tree-grid panel (JetBrains.ReSharper.Feature.Services.Tree,
// JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser; the tree models and descriptors are stubs/Platform's): the
// descriptor that fills a browser with occurrences and the WPF panel that shows one. Plain: the panel keeps checked
// states; nothing is drawn.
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

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  using JetBrains.Application.UI.BindableLinq.Collections;
  using JetBrains.Application.UI.BindableLinq.Interfaces;
  using JetBrains.Application.UI.Controls.TreeView;
  using JetBrains.Application.UI.Controls.Utils;
  using JetBrains.Application.UI.TreeModels;
  using JetBrains.IDE.TreeBrowser;

  /// <summary>A section of an occurrence browser: its occurrences as a tree, one node each.</summary>
  public class OccurrenceSection
  {
    public OccurrenceSection(IEnumerable<IOccurrence> occurrences)
    {
      foreach (var occurrence in occurrences) Model.RootsUnsorted.Add(new OccurrenceNode(Model, occurrence));
    }

    public TreeSimpleModel Model { get; } = new TreeSimpleModel();

    private sealed class OccurrenceNode : TreeModelNodeBase
    {
      private readonly FakeBindableList<TreeModelNode> myChildren = new FakeBindableList<TreeModelNode>();

      public OccurrenceNode(TreeModel model, IOccurrence occurrence) : base(model, null, occurrence)
      {
      }

      public override IBindableCollection<TreeModelNode> ChildrenUnsorted => myChildren;
    }
  }

  /// <summary>A tree browser of occurrences.</summary>
  public abstract class OccurrenceBrowserDescriptor : TreeModelBrowserDescriptor
  {
    private readonly List<OccurrenceSection> mySections = new List<OccurrenceSection>();

    protected OccurrenceBrowserDescriptor(ISolution solution) : base(solution)
    {
    }

    public IList<OccurrenceSection> OccurrenceSections => mySections;

    /// <summary>Presents each node by its occurrence (the host's presenters are not rebuilt).</summary>
    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter { get; } = new StructuredPresenter<TreeModelNode, IPresentableItem>();

    public void SetResults(ICollection<IOccurrence> occurrences)
    {
      mySections.Clear();
      mySections.Add(new OccurrenceSection(occurrences));
    }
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
