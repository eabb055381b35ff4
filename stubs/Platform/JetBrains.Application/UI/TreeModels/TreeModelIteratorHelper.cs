// Stand-in for the IDE platform's tree models (JetBrains.Application.UI.TreeModels.TreeModelIteratorHelper): the
// nodes of a model, depth first.
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Application.UI.TreeModels
{
  public static class TreeModelIteratorHelper
  {
    /// <summary>The nodes of the model, each before its children, in tree order.</summary>
    public static IEnumerable<TreeModelNode> Enumerate(TreeModel model)
    {
      var pending = new Stack<TreeModelNode>(model.RootsUnsorted.Reverse());
      while (pending.Count > 0)
      {
        var node = pending.Pop();
        yield return node;
        foreach (var child in node.ChildrenUnsorted.Reverse()) pending.Push(child);
      }
    }
  }
}
