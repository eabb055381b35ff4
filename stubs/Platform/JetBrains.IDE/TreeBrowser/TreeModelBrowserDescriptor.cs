// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.TreeModelBrowserDescriptorBase,
// TreeModelBrowserDescriptor): what a tree browser shows — a model, a presenter, a title and menus — and how it
// behaves as the tree view's controller; navigation from a node is the descriptor's. Plain defaults: single
// selection, collapsible roots, no quick search, no drag and drop, guarded actions, top-level nodes expanded.
using System;
using System.Collections.Generic;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.IDE.TreeBrowser
{
  public abstract class TreeModelBrowserDescriptorBase : ITreeViewController
  {
    public IProperty<string> Title { get; } = new Property<string>("TreeModelBrowserDescriptor.Title");
    public abstract TreeModel Model { get; }
    public abstract StructuredPresenter<TreeModelNode, IPresentableItem> Presenter { get; }
    public virtual string ContextMenuID => null;
    public virtual string ActionBarID => null;

    public virtual bool SupportMultiSelection => false;
    public virtual bool RootNodesCollapsable { get; set; } = true;
    public virtual bool AutoExpandSingleChild => false;
    public virtual bool UpdateColumnWidthsOnNodeCreation => false;
    public virtual bool DragDropSupported => false;
    public virtual bool GuardActions => true;
    public virtual bool QuickSearchSupported => false;
    public virtual bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText) => false;
    public virtual bool VisibilitySupported => false;
    public virtual bool VisibilityState(TreeModelNode modelNode) => true;
    public virtual bool ExpandNodeInitially(TreeModelNode modelNode) => modelNode.Parent == null;
    public virtual IEnumerable<TreeModelNode> GetDefaultNodes(TreeModel model) => null;

    /// <summary>Whether a node's data value is an occurrence that next/previous-occurrence stops at.</summary>
    public virtual bool AcceptOccurrence(object dataValue) => true;

    /// <summary>Opens what the node stands for; tells whether it did.</summary>
    public virtual bool Navigate(TreeModelNode node, PopupWindowContextSource windowContext, bool transferFocus, TabOptions tabOptions) => false;
  }

  public abstract class TreeModelBrowserDescriptor : TreeModelBrowserDescriptorBase
  {
    protected TreeModelBrowserDescriptor(ISolution solution, IUIApplication environment, ITooltipManager tooltipManager,
      IWindowsHookManager hookManager, IActionManager actionManager)
    {
      Solution = solution;
      Environment = environment;
      TooltipManager = tooltipManager;
      HookManager = hookManager;
      ActionManager = actionManager;
    }

    public ISolution Solution { get; }
    public IUIApplication Environment { get; }

    /// <summary>Lives while the browser is shown; ends when its panel goes.</summary>
    public LifetimeDefinition LifetimeDefinition { get; } = new LifetimeDefinition();
    public ITooltipManager TooltipManager { get; }
    public IWindowsHookManager HookManager { get; }
    public IActionManager ActionManager { get; }

    /// <summary>The automation of the view that shows the model; by default none is ready.</summary>
    public virtual IAutomation CreateViewAutomation(TreeModel model) => new TreeModelViewAutomation(model, this);
  }

  /// <summary>The model of a tree view: the tree model and its controller.</summary>
  public class TreeModelViewAutomation : IAutomation
  {
    public TreeModelViewAutomation(TreeModel model, ITreeViewController controller)
    {
      Model = model;
      Controller = controller;
    }

    public TreeModel Model { get; }
    public ITreeViewController Controller { get; }
  }
}

namespace JetBrains.IDE
{
  [Flags]
  public enum TabOptions { Default = 0, PreserveOld = 1, AlwaysNew = 2, SingleClick = 4, ReplaceCurrent = 8 }
}
