using System.Collections.Generic;

#pragma warning disable 1591

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Is invoked either when the state of a single tree node is changed
  /// by the user by checking/unchecking its check box either
  /// when the state of a number of tree nodes is changed
  /// by selecting/unselecting a number of tree nodes
  /// while holding down the Ctrl key.
  /// 
  /// This delegate MUST be specified upon initialization of a
  /// multi-select intellisense items' grid.
  /// </summary>
  public delegate void ToggleTreeNodeCheckStateHandler(ICollection<DevExpressTreeNode> nodes);
}
