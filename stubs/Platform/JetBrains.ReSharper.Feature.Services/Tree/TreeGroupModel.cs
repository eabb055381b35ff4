// Stand-in for the IDE's tree models (JetBrains.ReSharper.Feature.Services.Tree.TreeGroupModel<T>): a tree of items
// grouped by the group providers (the first gives the roots, the next their children, ...), siblings sorted by the
// comparer. Plain: the tree is built again from the items when asked.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  public class TreeGroupModel<T> : TreeModel
  {
    public IList<IGroupProvider<T>> GroupProviders { get; set; } = new List<IGroupProvider<T>>();
    public IList<T> Items { get; set; } = new List<T>();
    public IComparer<TreeModelNode> Comparer { get; set; }

    protected override IBindableCollection<TreeModelNode> GetRootsUnsorted() => Build(null, Items, 0);

    private FakeBindableList<TreeModelNode> Build(TreeModelNode parent, IEnumerable<T> items, int level)
    {
      var nodes = new List<TreeModelNode>();
      if (level >= GroupProviders.Count)
        nodes.AddRange(items.Select(item => (TreeModelNode) new Node(this, parent, item, null)));
      else
        foreach (var group in items.GroupBy(item => GroupProviders[level].GetGroup(item)))
        {
          var node = new Node(this, parent, group.Key, null);
          node.Children.AddRange(Build(node, group, level + 1));
          nodes.Add(node);
        }
      if (Comparer != null) nodes.Sort(Comparer);
      return new FakeBindableList<TreeModelNode>(nodes);
    }

    private sealed class Node : TreeModelNodeBase
    {
      public Node(TreeModel model, TreeModelNode parent, object dataValue, object unused) : base(model, parent, dataValue)
      {
      }

      public FakeBindableList<TreeModelNode> Children { get; } = new FakeBindableList<TreeModelNode>();

      public override IBindableCollection<TreeModelNode> ChildrenUnsorted => Children;
    }
  }
}
