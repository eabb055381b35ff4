/*
 * Reparenting rules for yFiles node drags, plus a holder pairing a moved diagram node with its new
 * group parent. Every gesture counts as reparenting, and only nodes tagged as diagram group nodes
 * may be reparented. A parent is valid only when it is tagged as a group node and the child is
 * tagged as a diagram graph node.
 */
using JetBrains.Application.UI.Diagramming.API;
using yWorks.Canvas.Input;
using yWorks.Support;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Input;
using yWorks.yFiles.UI.Model;

namespace JetBrains.Diagramming.Wrapper {
  public class MyReparentNodeHandler : ReparentNodeHandler {
    public override bool IsReparentGesture(IInputModeContext context, INode node) {
      return true;
    }
    public override bool CanReparent(IInputModeContext context, INode node) {
      return node.Tag is IDiagramGroupNode;
    }
    public override bool IsValidParent(IInputModeContext context, INode node, INode newParent) {


      // A null node or parent is never valid.
      if (node == null || newParent == null) {
        return false;
      }

      if (!(newParent.Tag is IDiagramGroupNode parentNode)) {
        return false;
      }

      if (!(node.Tag is IDiagramGraphNode childNode)) {
        return false;
      }

      return true;
    }
  }
  public class ReparentingDataClass {
    private readonly IDiagramGraphNode myMovedNode;
    private readonly IDiagramGroupNode myNewParentNode;

    public ReparentingDataClass(IDiagramGraphNode movedNode, IDiagramGroupNode newParentNode) {
      myMovedNode = movedNode;
      myNewParentNode = newParentNode;
    }

    public IDiagramGraphNode MovedNode {
      get { return myMovedNode; }
    }

    public IDiagramGroupNode NewParentNode {
      get { return myNewParentNode; }
    }
  }
}
