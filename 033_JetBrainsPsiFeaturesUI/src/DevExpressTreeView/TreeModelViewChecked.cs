/*
 * Keeps a tri-state checkbox for each node of a tree view and draws it over the node's state
 * image. Check state lives in two sets of model nodes rather than on view nodes, and
 * SynchronizeNode copies it into each view node's StateImageIndex. SetNodeState first raises a
 * cancellable NodeStateChanging, then stores the state and pushes it down to the children. It then
 * recomputes each ancestor as Checked, Unchecked or Indeterminate. Space toggles the selected
 * nodes, and mouse input toggles a checkbox only when it is pressed and released on the same node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Util;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  [ToolboxItem(true)]
  public class TreeModelViewChecked : TreeModelPresentableView
  {
    /// <summary>
    /// A node in neither set is Unchecked; SetNodeStateCore keeps the two sets disjoint, so each
    /// node has exactly one state.
    /// </summary>
    private readonly JetHashSet<TreeModelNode> myCheckedModelNodes = new JetHashSet<TreeModelNode>();
    private readonly JetHashSet<TreeModelNode> myIntermediateModelNodes = new JetHashSet<TreeModelNode>();

    /// <summary>
    /// One painter shared by every instance; RaiseCustomDrawNodeImages uses it to draw each
    /// checkbox.
    /// </summary>
    private static readonly WindowsXPCheckObjectPainter myCheckBoxPainter = new WindowsXPCheckObjectPainter();

    /// <summary>
    /// Node whose checkbox got a plain left press; OnMouseUp toggles only when the release lands on
    /// this same node's checkbox, and GetObjectInfo draws it pressed until then.
    /// </summary>
    private TreeModelViewNode myCaptureNode;
    /// <summary>
    /// Node whose checkbox is under the pointer; it is drawn hot only while myTrackCheckBox is also
    /// set.
    /// </summary>
    private TreeModelViewNode myTrackNode;
    private bool myTrackCheckBox;

    public TreeModelViewChecked(ITreeViewController controller, IUIApplication environment,
      ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
    }

    public TreeModelViewChecked(TreeModel model, ITreeViewController controller, IUIApplication environment,
      ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(model, controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
    }

    public override TreeModelViewState CreateViewState()
    {
      return new TreeModelViewStateChecked(this);
    }

    protected override void Initialize()
    {
      base.Initialize();
      // The images are in the order SynchronizeNode relies on: 0 unchecked, 1 checked, 2
      // indeterminate.
      var resourceManager = new System.Resources.ResourceManager(typeof(TreeModelViewChecked));
      StateImageList = new ImageList
      {
        ColorDepth = ColorDepth.Depth8Bit,
        ImageSize = new Size(16, 16),
        ImageStream = ((ImageListStreamer)resourceManager.GetObject("myCheckImageList.ImageStream")),
        TransparentColor = Color.Magenta
      };
    }

    protected override void InitializeCells(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      base.InitializeCells(viewNode, modelNode);
      // A newly built view node gets its image from the stored model state, so the state outlives
      // the view nodes themselves.
      SynchronizeNode(modelNode);
    }

    public virtual CheckState GetNodeState(TreeModelViewNode viewNode)
    {
      return GetNodeState(viewNode.ToModel());
    }

    /// <summary>
    /// Checked is tested first, so if a node were somehow in both sets it would report Checked.
    /// </summary>
    public virtual CheckState GetNodeState(TreeModelNode modelNode)
    {
      if (myCheckedModelNodes.Contains(modelNode))
      {
        return CheckState.Checked;
      }
      if (myIntermediateModelNodes.Contains(modelNode))
      {
        return CheckState.Indeterminate;
      }
      return CheckState.Unchecked;
    }

    /// <summary>
    /// Works on the model tree, so children are reached even when they have no view node; a handler
    /// cancelling this node stops the whole cascade below and above it.
    /// </summary>
    public void SetNodeState(TreeModelNode modelNode, CheckState state)
    {
      var args = new NodeStateChangingEventArgs(modelNode, state);
      OnNodeStateChanging(args);
      if (args.Cancel)
      {
        return;
      }
      SetNodeStateCore(modelNode, state);
      SetChildrenState(modelNode, state);
      SetParentState(modelNode, state);
    }

    /// <summary>
    /// Unlike the model overload, this one walks view nodes: hidden children are skipped, and
    /// hidden siblings do not count when the parent is recomputed.
    /// </summary>
    public void SetNodeState(TreeModelViewNode viewNode, CheckState state)
    {
      var modelNode = viewNode.ToModel();
      var args = new NodeStateChangingEventArgs(modelNode, state);
      OnNodeStateChanging(args);
      if (args.Cancel)
      {
        return;
      }
      SetNodeStateCore(modelNode, state);
      SetChildrenState(viewNode, state);
      SetParentState(viewNode, state);
    }

    public event EventHandler<NodeStateChangedEventArgs> NodeStateChanged;
    public event EventHandler<NodeStateChangingEventArgs> NodeStateChanging;

    protected virtual void OnNodeStateChanging(NodeStateChangingEventArgs e)
    {
      var ev = NodeStateChanging;
      if (ev != null)
      {
        ev(this, e);
      }
    }

    protected virtual void OnNodeStateChanged(NodeStateChangedEventArgs e)
    {
      var ev = NodeStateChanged;
      if (ev != null)
      {
        ev(this, e);
      }
    }

    /// <summary>
    /// Sets only the stored state of this one node, with no cascade and no Changing event;
    /// ancestors are updated through this method, so a handler cannot veto a parent change.
    /// </summary>
    protected virtual void SetNodeStateCore(TreeModelNode modelNode, CheckState state)
    {
      var changed = false;
      switch (state)
      {
        case CheckState.Unchecked:
          if (myIntermediateModelNodes.Contains(modelNode))
          {
            myIntermediateModelNodes.Remove(modelNode);
            changed = true;
          }
          if (myCheckedModelNodes.Contains(modelNode))
          {
            myCheckedModelNodes.Remove(modelNode);
            changed = true;
          }
          break;
        case CheckState.Checked:
          if (myIntermediateModelNodes.Contains(modelNode))
          {
            myIntermediateModelNodes.Remove(modelNode);
            changed = true;
          }
          if (!myCheckedModelNodes.Contains(modelNode))
          {
            myCheckedModelNodes.Add(modelNode);
            changed = true;
          }
          break;
        case CheckState.Indeterminate:
          if (!myIntermediateModelNodes.Contains(modelNode))
          {
            myIntermediateModelNodes.Add(modelNode);
            changed = true;
          }
          if (myCheckedModelNodes.Contains(modelNode))
          {
            myCheckedModelNodes.Remove(modelNode);
            changed = true;
          }
          break;
        default:
          // Any value outside the three CheckState members is rejected.
          throw new ArgumentOutOfRangeException("state");
      }
      // Setting a node to the state it already has does not redraw it and raises no Changed event.
      if (!changed)
      {
        return;
      }
      SynchronizeNode(modelNode);
      OnNodeStateChanged(new NodeStateChangedEventArgs(modelNode, state));
    }

    private void SetChildrenState(TreeModelNode modelNode, CheckState state)
    {
      if (!modelNode.HasChildren)
      {
        return;
      }
      // Each child goes through the full SetNodeState, so each one raises its own cancellable
      // Changing event and recurses into its own children.
      foreach (var childModelNode in modelNode.ChildrenUnsorted)
      {
        SetNodeState(childModelNode, state);
      }
    }

    private void SetChildrenState(TreeModelViewNode viewNode, CheckState state)
    {
      if (!viewNode.HasChildren)
      {
        return;
      }
      // The child view nodes may not exist yet, so they are created before Nodes is enumerated.
      EnsureDescendants(viewNode);
      foreach (TreeModelViewNode childViewNode in viewNode.Nodes)
      {
        if (!childViewNode.Visible)
        {
          continue;
        }
        SetNodeState(childViewNode, state);
      }
    }

    private void SetParentState(TreeModelNode modelNode, CheckState state)
    {
      var parentModelNode = Model.GetNodeContainer(modelNode);
      if (parentModelNode == null)
      {
        return;
      }
      // The parent starts with the new state and falls back to Indeterminate at the first sibling
      // that differs; e.g. checking one of three children while the other two are Unchecked makes
      // the parent Indeterminate.
      var parentState = state;
      foreach (var childModelNode in parentModelNode.ChildrenUnsorted)
      {
        if (childModelNode == modelNode)
        {
          continue;
        }
        var childState = GetNodeState(childModelNode);
        if (childState != parentState)
        {
          parentState = CheckState.Indeterminate;
          break;
        }
      }
      SetNodeStateCore(parentModelNode, parentState);
      // The result climbs the tree until GetNodeContainer returns null, which ends the recursion.
      SetParentState(parentModelNode, parentState);
    }

    private void SetParentState(TreeModelViewNode viewNode, CheckState state)
    {
      var parentViewNode = (TreeModelViewNode)viewNode.ParentNode;
      if (parentViewNode == null)
      {
        return;
      }
      var parentState = state;
      foreach (TreeModelViewNode childViewNode in parentViewNode.Nodes)
      {
        // The changed node is skipped because its new state is already held in parentState.
        if (childViewNode == viewNode || !childViewNode.Visible)
        {
          continue;
        }
        var childState = GetNodeState(childViewNode);
        if (childState != parentState)
        {
          parentState = CheckState.Indeterminate;
          break;
        }
      }
      var parentModelNode = parentViewNode.ToModel();
      SetNodeStateCore(parentModelNode, parentState);
      SetParentState(parentViewNode, parentState);
    }

    private void SynchronizeNode(TreeModelNode modelNode)
    {
      // With no view node (not yet built) only the stored sets change; InitializeCells applies the
      // image later.
      var viewNode = ModelToView(modelNode);
      if (viewNode == null)
      {
        return;
      }
      var state = GetNodeState(modelNode);
      if (state == CheckState.Unchecked)
      {
        viewNode.StateImageIndex = 0;
        return;
      }
      viewNode.StateImageIndex = state == CheckState.Checked ? 1 : 2;
    }

    public void ToggleNodeState(TreeModelNode modelNode)
    {
      var state = GetNodeState(modelNode);
      // Unchecked and Indeterminate both become Checked, and only Checked becomes Unchecked.
      SetNodeState(modelNode, state == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
    }

    public void ToggleNodeState(TreeModelViewNode viewNode)
    {
      var state = GetNodeState(viewNode);
      SetNodeState(viewNode, state == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.KeyData == Keys.Space)
      {
        var selection = Selection;
        // Indeterminate nodes are ignored; if every other selected node is Checked the selection
        // is unchecked, otherwise it is checked. E.g. Checked and Unchecked give Indeterminate, so
        // all become Checked; a selection that is entirely Indeterminate leaves null, so all
        // become Checked too.
        CheckState? totalState = null;
        foreach (TreeModelViewNode viewNode in selection)
        {
          var state = GetNodeState(viewNode);
          if (state != CheckState.Indeterminate)
          {
            if (totalState != null)
            {
              if (totalState != state)
              {
                totalState = CheckState.Indeterminate;
              }
            }
            else
              totalState = state;
          }
        }
        ExecuteWithGuard("TreeModelViewChecked.OnKeyDown", () =>
        {
          foreach (TreeModelViewNode viewNode in selection)
          {
            SetNodeState(viewNode, totalState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
          }
        });
        e.Handled = true;
      }
      else
      {
        base.OnKeyDown(e);
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      // The capture taken in OnMouseDown is released on any button release.
      if (myCaptureNode != null && Capture)
      {
        Capture = false;
      }
      if (e.Button == MouseButtons.Left && ModifierKeys == Keys.None)
      {
        var hitInfo = CalcHitInfo(e.Location);
        // Requiring hitInfo.Node to equal myCaptureNode means a press that is dragged off to
        // another checkbox toggles nothing.
        if (hitInfo.HitInfoType == HitInfoType.Checkbox && hitInfo.Node != null && hitInfo.Node == myCaptureNode)
        {
          ExecuteWithGuard("TreeModelViewChecked.OnMouseUp", () => ToggleNodeState((TreeModelViewNode)hitInfo.Node));
        }
        // The pressed look is cleared only by a plain left release; other releases keep
        // myCaptureNode.
        myCaptureNode = null;
      }
      base.OnMouseUp(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      // The old node is redrawn so that its hot highlight disappears.
      var oldTrackNode = myTrackNode;
      myTrackNode = null;
      myTrackCheckBox = false;
      if (oldTrackNode != null)
      {
        InvalidateNode(oldTrackNode);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      var hitInfo = CalcHitInfo(e.Location);
      var oldTrackNode = myTrackNode;
      // The new hot node and the previous one are both invalidated so the highlight moves.
      if (hitInfo.HitInfoType == HitInfoType.Checkbox && hitInfo.Node != null)
      {
        myTrackNode = (TreeModelViewNode)hitInfo.Node;
        myTrackCheckBox = true;
        InvalidateNode(myTrackNode);
      }
      else
      {
        myTrackNode = null;
        myTrackCheckBox = true;
      }
      if (oldTrackNode != null)
      {
        InvalidateNode(oldTrackNode);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left && ModifierKeys == Keys.None)
      {
        var hitInfo = CalcHitInfo(e.Location);
        // The mouse is captured so that the release is seen even if it happens outside the
        // control.
        if (hitInfo.Node != null && hitInfo.HitInfoType == HitInfoType.Checkbox)
        {
          myCaptureNode = (TreeModelViewNode)hitInfo.Node;
          Capture = true;
        }
      }
      base.OnMouseDown(e);
    }

    /// <summary>
    /// The checkbox painter replaces the default drawing of the state image inside e.StateRect.
    /// </summary>
    protected override void RaiseCustomDrawNodeImages(CustomDrawNodeImagesEventArgs e)
    {
      var viewNode = (TreeModelViewNode)e.Node;
      var objectInfo = GetObjectInfo(viewNode, e.StateRect);
      ObjectPainter.DrawObject(e.Cache, myCheckBoxPainter, objectInfo);
      e.Handled = true;
    }

    private CheckObjectInfoArgs GetObjectInfo(TreeModelViewNode viewNode, Rectangle glyphRectangle)
    {
      var checkObjectInfo = new CheckObjectInfoArgs(new DevExpress.Utils.AppearanceObject())
      {
        Cache = ViewInfo.GInfo.Cache,
        CheckStyle = CheckStyles.Standard,
        CheckState = GetNodeState(viewNode),
        GlyphRect = glyphRectangle,
        State = viewNode == myTrackNode && myTrackCheckBox ? DevExpress.Utils.Drawing.ObjectState.Hot : DevExpress.Utils.Drawing.ObjectState.Normal
      };
      if (viewNode == myCaptureNode)
      {
        checkObjectInfo.State |= DevExpress.Utils.Drawing.ObjectState.Pressed;
      }
      if (!viewNode.TreeModelView.Enabled)
      {
        checkObjectInfo.State |= DevExpress.Utils.Drawing.ObjectState.Disabled;
      }
      return checkObjectInfo;
    }
  }

  /// <summary>
  /// Passed to NodeStateChanging with the requested state; setting Cancel stops SetNodeState for
  /// this node and its subtree.
  /// </summary>
  public class NodeStateChangingEventArgs : CancelEventArgs
  {
    readonly private TreeModelNode myNode;
    readonly private CheckState myState;

    public NodeStateChangingEventArgs(TreeModelNode node, CheckState state)
    {
      myNode = node;
      myState = state;
    }

    public NodeStateChangingEventArgs(TreeModelNode node, CheckState state, bool cancel)
      : base(cancel)
    {
      myNode = node;
      myState = state;
    }

    public TreeModelNode Node
    {
      get { return myNode; }
    }

    public CheckState State
    {
      get { return myState; }
    }
  }

  /// <summary>
  /// Raised by SetNodeStateCore after a node's stored state actually changed, including ancestors
  /// whose state was recomputed.
  /// </summary>
  public class NodeStateChangedEventArgs : EventArgs
  {
    readonly private TreeModelNode myNode;
    readonly private CheckState myState;

    public NodeStateChangedEventArgs(TreeModelNode node, CheckState state)
    {
      myNode = node;
      myState = state;
    }

    public TreeModelNode Node
    {
      get { return myNode; }
    }

    public CheckState State
    {
      get { return myState; }
    }
  }
}
