// Stand-in for the IDE's tree browsers (JetBrains.IDE.TreeBrowser.TreeModelBrowserDescriptorBase,
// TreeModelBrowserDescriptor): what a tree browser shows — a model, a presenter, a title and menus — and how it
// behaves as the tree view's controller, its groupings and the updates it asks its views for; navigation from a node
// is the descriptor's; it may preview the selected node. Plain defaults: single selection, collapsible roots, no quick
// search, no drag and drop, guarded actions, top-level nodes expanded, no preview.
using System;
using System.Collections.Generic;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WindowManagement;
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

    public virtual ISolution Solution => null;

    private UpdateKind myNeedUpdate;

    /// <summary>Raised when the descriptor asks its views to update.</summary>
    public event EventHandler<UpdateEventArgs> UpdateRequested;

    /// <summary>The update the descriptor still needs.</summary>
    public virtual UpdateKind NeedUpdate() => myNeedUpdate;

    /// <summary>Brings the model up to date for the kind of update; afterwards none is needed.</summary>
    public virtual void Update(UpdateKind updateKind) => myNeedUpdate = UpdateKind.Update_None;

    protected void RequestUpdate(UpdateKind kind, bool immediate)
    {
      if (kind > myNeedUpdate) myNeedUpdate = kind;
      UpdateRequested?.Invoke(this, new UpdateEventArgs(kind, immediate));
    }

    public virtual PreviewSupport PreviewSupport => PreviewSupport.PreviewSupport_None;
    public virtual string PreviewActionName => "Preview";
    public virtual EitherControl PreviewCreateControl(WindowFrame framePreview) => null;

    public virtual void PreviewUpdate(EitherControl previewControl, TreeModelNode modelNode, ref IPresentableItem previewCaption)
    {
    }

    /// <summary>Puts the descriptor's own controls into its tool bar; false when it adds none.</summary>
    public virtual bool CustomizeActionBar(IActionBar actionBar) => false;
  }

  public abstract class TreeModelBrowserDescriptor : TreeModelBrowserDescriptorBase
  {
    protected readonly Lifetime myLifetime;
    protected readonly ISolution mySolution;

    private readonly List<TreeModelGrouping> myGroupings = new List<TreeModelGrouping>();
    private TreeModelGrouping myActiveGrouping;

    protected TreeModelBrowserDescriptor(ISolution solution, IUIApplication environment, ITooltipManager tooltipManager,
      IWindowsHookManager hookManager, IActionManager actionManager)
    {
      Solution = mySolution = solution;
      Environment = environment;
      TooltipManager = tooltipManager;
      HookManager = hookManager;
      ActionManager = actionManager;
      LifetimeDefinition = Lifetime.Define(solution?.GetLifetime() ?? Lifetime.Eternal, GetType().Name);
      myLifetime = LifetimeDefinition.Lifetime;
    }

    /// <summary>A browser of the solution's data, shown with the shell's services.</summary>
    protected TreeModelBrowserDescriptor(ISolution solution) : this(solution, null, null, null, null)
    {
    }

    /// <summary>Ends the browser's lifetime when terminated.</summary>
    public LifetimeDefinition LifetimeDefinition { get; }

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

    protected virtual int DefaultGroupingIndex { get; set; }

    protected virtual void GroupChangeCommitted(object sender, EventArgs e)
    {
    }

    /// <summary>Asks the browser to show the model again.</summary>
    public void RequestUpdate(UpdateKind kind)
    {
      RequestUpdate(kind, false);
      Updated?.Invoke(kind);
    }

    public event Action<UpdateKind> Updated;

    public override ISolution Solution { get; }
    public IUIApplication Environment { get; }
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
