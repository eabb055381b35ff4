// Stand-in for the IDE platform's WPF tree view (JetBrains.UI.Controls.TreeListView.TreeModelPresentableViewWPF,
// ContextMenuRequestArgs, ItemActivatedArgs): a WPF control that shows a tree model with a presenter and custom
// presenters by data type, raises focus, navigation and context-menu requests, and publishes data rules. Plain: it
// keeps the model, the presenters and the node in focus; WPF can't be shown here.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Util;

namespace JetBrains.UI.Controls.TreeListView
{
  /// <summary>
  /// Imitates the platform's WPF tree view. It only holds the model, controller, environment,
  /// presenter and focused node. FocusOn, ActivateFocused and RequestContextMenu raise the
  /// FocusedNodeChanged, Navigate and ContextMenuRequested events. AddDataRules publishes
  /// WindowContextSource as the popup context source.
  /// </summary>
  public class ItemActivatedArgs : EventArgs
  {
    public ItemActivatedArgs(object sourceObject, ModifierKeys modifierKeys)
    {
      SourceObject = sourceObject;
      ModifierKeys = modifierKeys;
    }

    public object SourceObject { get; }
    public ModifierKeys ModifierKeys { get; }
    public bool Handled { get; set; }
  }

  public class ContextMenuRequestArgs : EventArgs
  {
    public ContextMenuRequestArgs(System.Windows.Point locationRelativeToSender)
    {
      LocationRelativeToSender = locationRelativeToSender;
    }

    public System.Windows.Point LocationRelativeToSender { get; }
  }

  public class TreeModelPresentableViewWPF : Control
  {
    public TreeModelPresentableViewWPF(TreeModel model, ITreeViewController controller, IUIApplication environment,
      IActionManager actionManager, IWindowsHookManager hookManager)
    {
      Model = model;
      Controller = controller;
      Environment = environment;
    }

    public TreeModel Model { get; set; }
    public ITreeViewController Controller { get; }
    public IUIApplication Environment { get; }
    public StructuredPresenter<TreeModelNode, IPresentableItem> Presenter { get; set; }
    public TypeHierarchyMap<object> CustomPresenters { get; } = new TypeHierarchyMapCached<object>();
    public TreeModelNode SelectedModel { get; private set; }
    public PopupWindowContextSource WindowContextSource { get; set; }

    public event EventHandler FocusedNodeChanged;
    public event EventHandler<ItemActivatedArgs> Navigate;
    public event Action<TreeModelPresentableViewWPF, ContextMenuRequestArgs> ContextMenuRequested;

    public void FocusOn(TreeModelNode node)
    {
      SelectedModel = node;
      FocusedNodeChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ActivateFocused(ModifierKeys modifiers) => Navigate?.Invoke(this, new ItemActivatedArgs(SelectedModel, modifiers));

    public void RequestContextMenu(System.Windows.Point location) => ContextMenuRequested?.Invoke(this, new ContextMenuRequestArgs(location));

    /// <summary>
    /// This method, ExpandAll and CollapseAll have empty bodies in this stub, so no node is
    /// redrawn, expanded or collapsed, unlike the platform view.
    /// </summary>
    public void UpdateAllNodesPresentation()
    {
    }

    public void ExpandAll()
    {
    }

    public void CollapseAll()
    {
    }

    public IList<IDataRule> AddDataRules(IList<IDataRule> rules) =>
      rules.AddRule("TreeModelPresentableViewWPF", UIDataConstantsEx.PopupWindowContextSource, context => WindowContextSource);
  }

  internal static class UIDataConstantsEx
  {
    public static DataConstant<PopupWindowContextSource> PopupWindowContextSource => JetBrains.Application.UI.DataContext.UIDataConstants.PopupWindowContextSource;
  }
}
