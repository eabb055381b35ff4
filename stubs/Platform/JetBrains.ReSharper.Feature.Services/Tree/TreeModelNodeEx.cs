// Stand-in for the IDE's tree models (JetBrains.ReSharper.Feature.Services.Tree: the number of items under a node, its
// leaves).
using System.Linq;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public static class TreeModelNodeEx
  {
    public static int GetItemCount(this TreeModelNode node) =>
      node.ChildrenUnsorted.Sum(child => child.HasChildren ? child.GetItemCount() : 1);
  }
}
