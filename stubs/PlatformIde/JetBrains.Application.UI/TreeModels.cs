// Stand-in for the IDE platform's tree-grid panel (JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser; the tree models,
// descriptors and occurrence browsers are stubs/Platform's): the WPF panel that shows a browser. Plain: the panel keeps
// checked states; nothing is drawn.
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

namespace JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser
{
  using System.Windows;
  using JetBrains.Application.Interop.NativeHook;
  using JetBrains.Application.UI.ActionSystem.ActionBar;
  using JetBrains.Application.UI.Components;
  using JetBrains.Application.UI.TreeModels;
  using JetBrains.IDE.ResultList;
  using JetBrains.IDE.TreeBrowser;

  /// <summary>A row's check box changed: the tree browsers' event arguments (stubs/PlatformWpf) under the name this panel's
  /// users import.</summary>
  public class NodeCheckedStateChangedEventArgs : JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser.NodeCheckedStateChangedEventArgs
  {
    public NodeCheckedStateChangedEventArgs(TreeModelNode node, bool? state) : base(node, state)
    {
    }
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
