// Stand-in for the IDE platform's abstract trees (JetBrains.Application.AbstractTreeBuilder): a tree control as a
// tree builder sees it — a root, nodes with parents, children and expansion — and the notice of a node's expansion.
using System.Collections.Generic;

namespace JetBrains.Application.AbstractTreeBuilder
{
  public interface IAbstractTreeNode
  {
    IAbstractTreeNode Parent { get; }
    IEnumerable<IAbstractTreeNode> Children { get; }
    bool Expanded { get; set; }
  }

  public delegate void ExpandedChangedHandler(object sender, IAbstractTreeNode node);

  public interface IAbstractTreeControl
  {
    IAbstractTreeNode Root { get; }
    event ExpandedChangedHandler ExpandedChanged;
    void RaiseExpandedChanged(IAbstractTreeNode node);
  }
}
