/*
 * Enumerates view nodes lazily in pre-order. GetEnumerator picks the start node and then steps
 * with Next or Previous. These rely on FirstVisible, LastVisible and DeepestLast to skip hidden
 * siblings, and they call the view's EnsureChildren before descending. Each enumeration starts
 * over from the start node, and the predicate filters only what is yielded, not where the walk
 * goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Walks the shown nodes of a <see cref="TreeModelView"/> in tree order, forward or backwards, from a start node
  /// (included) or from the first (last) node. Children are built on the way, so collapsed parts are walked too;
  /// hidden nodes are skipped with their subtrees. Only nodes the predicate accepts are yielded.
  /// </summary>
  public class TreeModelViewNodeIterator : IEnumerable<TreeModelViewNode>
  {
    public enum IterationDirection
    {
      Forward,
      Backwards
    }

    private readonly TreeModelView myView;
    private readonly Predicate<TreeModelViewNode> myPredicate;
    private readonly IterationDirection myDirection;
    private readonly TreeModelViewNode myStartNode;

    public TreeModelViewNodeIterator(TreeModelView view, Predicate<TreeModelViewNode> predicate, IterationDirection direction,
      TreeModelViewNode startNode)
    {
      myView = view;
      myPredicate = predicate;
      myDirection = direction;
      myStartNode = startNode;
    }

    public IEnumerator<TreeModelViewNode> GetEnumerator()
    {
      // The start node is tested and yielded like any other node. Without one, a backwards walk
      // begins at the deepest last shown node, which is the last node in pre-order.
      var node = myStartNode ?? (myDirection == IterationDirection.Forward ? First() : Last());
      for (; node != null; node = myDirection == IterationDirection.Forward ? Next(node) : Previous(node))
      {
        if (node.Visible && (myPredicate == null || myPredicate(node)))
          yield return node;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private TreeModelViewNode First()
    {
      return FirstVisible(myView.Nodes.FirstNode as TreeModelViewNode);
    }

    private TreeModelViewNode Last()
    {
      var node = LastVisible(myView.Nodes.LastNode as TreeModelViewNode);
      return node == null ? null : DeepestLast(node);
    }

    private TreeModelViewNode Next(TreeModelViewNode node)
    {
      // Children are built only for nodes that report having them; if all of them are hidden, the
      // walk moves on to the siblings.
      if (node.HasChildren)
      {
        myView.EnsureChildren(node);
        var child = FirstVisible(node.FirstNode as TreeModelViewNode);
        if (child != null)
          return child;
      }
      // Climbs the ancestors to find the nearest shown next sibling; after the last descendant of
      // the last root there is none, and the walk ends.
      for (; node != null; node = node.ParentNode as TreeModelViewNode)
      {
        var sibling = FirstVisible(node.NextNode as TreeModelViewNode);
        if (sibling != null)
          return sibling;
      }
      return null;
    }

    private TreeModelViewNode Previous(TreeModelViewNode node)
    {
      var sibling = LastVisible(node.PrevNode as TreeModelViewNode);
      if (sibling != null)
        return DeepestLast(sibling);
      // With no shown earlier sibling, the parent comes next backwards, since in pre-order a
      // parent precedes all its children.
      return node.ParentNode as TreeModelViewNode;
    }

    private TreeModelViewNode DeepestLast(TreeModelViewNode node)
    {
      // Follows the last shown child down each level; e.g. from root R with children A and B,
      // where B has a child C, it returns C.
      while (node.HasChildren)
      {
        myView.EnsureChildren(node);
        var child = LastVisible(node.LastNode as TreeModelViewNode);
        if (child == null)
          break;
        node = child;
      }
      return node;
    }

    private static TreeModelViewNode FirstVisible(TreeModelViewNode node)
    {
      while (node != null && !node.Visible)
        node = node.NextNode as TreeModelViewNode;
      return node;
    }

    private static TreeModelViewNode LastVisible(TreeModelViewNode node)
    {
      while (node != null && !node.Visible)
        node = node.PrevNode as TreeModelViewNode;
      return node;
    }
  }
}
