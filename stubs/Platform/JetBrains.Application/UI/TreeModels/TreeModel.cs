// Stand-in for the IDE platform's tree models (JetBrains.Application.UI.TreeModels.TreeModel): the roots of a tree
// of nodes that views show, the lookup of nodes by their data value, and the update bracket (Updating, Updated) in
// which the model changes. Plain: nodes are found by walking the tree; roots and children keep their order.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;

namespace JetBrains.Application.UI.TreeModels
{
  public abstract class TreeModel
  {
    private int myUpdateCount;

    public event EventHandler Updating;
    public event EventHandler Updated;

    public bool InUpdate => myUpdateCount > 0;

    protected abstract IBindableCollection<TreeModelNode> GetRootsUnsorted();

    public IBindableCollection<TreeModelNode> RootsUnsorted => GetRootsUnsorted();

    public virtual IBindableView<TreeModelNode> Roots => new BindableView<TreeModelNode>(GetRootsUnsorted());

    /// <summary>The nodes whose data value equals the given one, in tree order.</summary>
    public List<TreeModelNode> GetNodes(object dataValue) => Descendants(GetRootsUnsorted()).Where(x => Equals(x.DataValue, dataValue)).ToList();

    private static IEnumerable<TreeModelNode> Descendants(IEnumerable<TreeModelNode> nodes)
    {
      foreach (var node in nodes)
      {
        yield return node;
        if (node.HasChildren)
          foreach (var child in Descendants(node.ChildrenUnsorted))
            yield return child;
      }
    }

    /// <summary>The node that holds the given one; null for a root.</summary>
    public TreeModelNode GetNodeContainer(TreeModelNode node) => node.Parent;

    /// <summary>Raises Updating now and Updated when disposed (outermost bracket only).</summary>
    public IDisposable UpdateCookie()
    {
      if (myUpdateCount++ == 0) Updating?.Invoke(this, EventArgs.Empty);
      return new Cookie(this);
    }

    private sealed class Cookie : IDisposable
    {
      private TreeModel myModel;
      public Cookie(TreeModel model) { myModel = model; }

      public void Dispose()
      {
        var model = myModel;
        myModel = null;
        if (model != null && --model.myUpdateCount == 0) model.Updated?.Invoke(model, EventArgs.Empty);
      }
    }
  }

  /// <summary>A model whose roots are a plain list.</summary>
  public class TreeSimpleModel : TreeModel
  {
    public new FakeBindableList<TreeModelNode> RootsUnsorted { get; } = new FakeBindableList<TreeModelNode>();

    protected override IBindableCollection<TreeModelNode> GetRootsUnsorted() => RootsUnsorted;
  }
}
