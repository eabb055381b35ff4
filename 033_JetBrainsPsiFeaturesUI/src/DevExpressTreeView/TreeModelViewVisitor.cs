/*
 * Visits a tree model depth-first through its view. VisitTreeModelView starts at the model's
 * roots, and VisitNodeIfShown filters each node. VisitTreeModelNode visits the node's view cells
 * and then recurses into its model children. Each cell visit dispatches on the value's type down
 * to rich strings and images, which are the empty leaf hooks. Every step is virtual, so an
 * override that skips the base call also cuts off everything below it.
 */
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Walks a <see cref="TreeModelView"/> as it shows its model: each model node in tree order with the cells of its
  /// view node, column by column, down to the rich text in them. Derived visitors override the steps they write.
  /// With <see cref="OnlySelection"/>, only the selected nodes (with their subtrees and the path to them) are walked.
  /// </summary>
  public abstract class TreeModelViewVisitor : ITreeModelViewVisitor
  {
    private readonly TreeModelView myModelView;

    protected TreeModelViewVisitor(TreeModelView modelView)
    {
      myModelView = modelView;
    }

    public TreeModelView ModelView
    {
      get { return myModelView; }
    }

    public bool OnlySelection { get; set; }

    public virtual void VisitTreeModelView(TreeModelView modelView, IProgressIndicator progress)
    {
      if (modelView.Model != null)
        VisitTreeModel(modelView.Model, progress);
    }

    public virtual void VisitTreeModel(TreeModel modelNode, IProgressIndicator progress)
    {
      foreach (var root in modelNode.Roots)
        VisitNodeIfShown(root, progress);
    }

    public virtual void VisitTreeModelNode(TreeModelNode modelNode, IProgressIndicator progress)
    {
      // A node with no view node still has its children walked; only its own cells are skipped.
      var viewNode = myModelView.EnsureModelToView(modelNode);
      if (viewNode != null)
        VisitTreeModelViewNode(viewNode, progress);
      // Children go through the same filter, so a hidden child is skipped along with its whole
      // subtree.
      if (modelNode.HasChildren)
        foreach (var child in modelNode.Children)
          VisitNodeIfShown(child, progress);
    }

    private void VisitNodeIfShown(TreeModelNode modelNode, IProgressIndicator progress)
    {
      var viewNode = myModelView.EnsureModelToView(modelNode);
      // A null view node is not treated as hidden and falls through to the selection test.
      if (viewNode != null && !viewNode.Visible)
        return;
      // A node is kept if it or an ancestor is selected, or if a selected node lies below it; e.g.
      // selecting B under A walks A as the path, then B and all of B's subtree, but not A's other
      // children.
      if (OnlySelection && !IsSelectedOrUnder(viewNode) && !HasSelectedBelow(modelNode))
        return;
      VisitTreeModelNode(modelNode, progress);
    }

    private static bool IsSelectedOrUnder(TreeModelViewNode viewNode)
    {
      // Starts at the node itself, so a selected node counts as under the selection; a null node
      // returns false.
      for (var node = viewNode; node != null; node = node.ParentNode as TreeModelViewNode)
        if (node.Selected)
          return true;
      return false;
    }

    private bool HasSelectedBelow(TreeModelNode modelNode)
    {
      // Uses ModelToView rather than the Ensure form, so a node with no view node has nothing
      // below it here; the whole selection is scanned for each node tested.
      return myModelView.ViewSelection.Any(selected => selected != null && IsBelow(selected, myModelView.ModelToView(modelNode)));
    }

    private static bool IsBelow(TreeModelViewNode node, TreeModelViewNode ancestor)
    {
      if (ancestor == null)
        return false;
      // Starts from the parent, so a node is never below itself.
      for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
        if (parent == ancestor)
          return true;
      return false;
    }

    public virtual void VisitTreeModelViewNode(TreeModelViewNode modelViewNode, IProgressIndicator progress)
    {
      // Only visible columns that are TreeModelViewColumn are visited, in the order VisibleColumns
      // lists them.
      foreach (var column in myModelView.VisibleColumns.OfType<TreeModelViewColumn>())
        VisitTreeModelViewNodeCell(modelViewNode, column, progress);
    }

    public virtual void VisitTreeModelViewNodeCell(TreeModelViewNode modelViewNode, TreeModelViewColumn modelViewColumn, IProgressIndicator progress)
    {
      var value = modelViewNode.GetCellValue(modelViewColumn);
      // Checked in this order, so a value matching several types goes to the first match; a null
      // value or one of any other type is ignored.
      if (value is IPresentableItem)
        VisitPresentableItem((IPresentableItem) value, progress);
      else if (value is PresentableItemBlock)
        VisitPresentableItemBlock((PresentableItemBlock) value, progress);
      else if (value is RichTextBlock)
        VisitRichTextBlock((RichTextBlock) value, progress);
      else if (value is RichText)
        VisitRichText((RichText) value, progress);
      else if (value is RichString)
        VisitRichString((RichString) value, progress);
      else if (value is PresentableItemImage)
        VisitPresentableItemImage((PresentableItemImage) value, progress);
    }

    public virtual void VisitPresentableItemBlock(PresentableItemBlock presentableItemBlock, IProgressIndicator progress)
    {
      foreach (var image in presentableItemBlock.Images)
        VisitPresentableItemImage(image, progress);
      VisitRichText(presentableItemBlock.RichText, progress);
    }

    public virtual void VisitPresentableItem(IPresentableItem presentableItem, IProgressIndicator progress)
    {
      foreach (var image in presentableItem.Images)
        VisitPresentableItemImage(image, progress);
      VisitRichText(presentableItem.RichText, progress);
    }

    public virtual void VisitPresentableItemImage(PresentableItemImage presentableItemImage, IProgressIndicator progress)
    {
    }

    public virtual void VisitRichTextBlock(RichTextBlock richTextBlock, IProgressIndicator progress)
    {
      foreach (var line in richTextBlock.Lines)
        VisitRichText(line, progress);
    }

    public virtual void VisitRichText(RichText richText, IProgressIndicator progress)
    {
      foreach (var part in richText.GetFormattedParts())
        VisitRichString(part, progress);
    }

    public virtual void VisitRichString(RichString richString, IProgressIndicator progress)
    {
    }
  }
}
