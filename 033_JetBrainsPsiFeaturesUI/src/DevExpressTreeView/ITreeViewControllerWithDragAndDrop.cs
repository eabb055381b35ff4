/*
 * Adds drag and drop to a tree view controller: DragStarting returns the effects allowed for the
 * selected nodes and their data object, Dragging answers for a node under a drag and may return
 * null, and DragDrop gets the target node and its relative location.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.TreeView;

#pragma warning disable 1591

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public interface ITreeViewControllerWithDragAndDrop : ITreeViewController
  {
    DragDropEffects DragStarting([NotNull] IList<TreeModelViewNode> selectedNodes, [NotNull] IDataObject dataObject);

    [CanBeNull]
    DragResponse Dragging([NotNull] TreeModelViewNode viewNode, [NotNull] DragEventArgs data);

    void DragDrop([NotNull] TreeModelViewNode viewNode, RelativeLocation location, [NotNull] DragEventArgs data);
  }
}
