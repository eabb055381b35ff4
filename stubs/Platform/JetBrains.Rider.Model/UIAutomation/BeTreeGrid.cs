// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.UIAutomation.BeTreeGrid): a list or tree of
// the back end's nodes. Plain: it keeps its content (a tree's root, a list's items) and the presenter the back end
// gave; the front end (here, a reader) asks it to present a node as it shows it, selects rows and asks for the data
// of the selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Collections.Viewable;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;

namespace JetBrains.Rider.Model.UIAutomation
{
  public class BeTreeGrid : BeControl
  {
    private readonly Func<Lifetime, object, BeTreeNode> myPresenter;

    public BeTreeGrid(string id, object configuration, Func<Lifetime, object, BeTreeNode> presenter)
    {
      ControlId.Value = id;
      Configuration = configuration;
      myPresenter = presenter;
    }

    public object Configuration { get; }
    public IViewableProperty<RichTextModel> EmptyText { get; } = new ViewableProperty<RichTextModel>();
    public IViewableProperty<BeIndefiniteProgress> Progress { get; } = new ViewableProperty<BeIndefiniteProgress>();

    /// <summary>A tree's root node, or a list's items.</summary>
    public IViewableProperty<object> Content { get; } = new ViewableProperty<object>();

    /// <summary>Shows the node for as long as the lifetime lives: the presenter builds its controls.</summary>
    public BeTreeNode Present(Lifetime nodeLifetime, object node) => myPresenter(nodeLifetime, node);

    /// <summary>The nodes in the order shown: a list's items.</summary>
    public virtual IReadOnlyList<object> Nodes => Content.Value is IEnumerable items ? items.Cast<object>().ToArray() : new object[0];

    /// <summary>The controls of each node, in the order shown.</summary>
    public IReadOnlyList<IReadOnlyList<BeControl>> Rows =>
      Nodes.Select(node => (IReadOnlyList<BeControl>) Present(Lifetime.Eternal, node).Controls).ToArray();

    /// <summary>The nodes of the rows the user selected last.</summary>
    public IReadOnlyList<object> SelectedNodes { get; private set; } = new object[0];

    public void SelectRows(params int[] indices)
    {
      var nodes = Nodes;
      SelectedNodes = indices.Select(index => nodes[index]).ToArray();
    }

    /// <summary>The data of the selected rows, for the actions of the grid: none unless the grid has data rules.</summary>
    public virtual IDataContext CreateDataContext() => new RulesDataContext(new IDataRule[0], null);

    public override string ToString() => "TreeGrid " + ControlId.Value;
  }

  /// <summary>A shown node: its controls and the properties the front end and the presenter share.</summary>
  public class BeTreeNode
  {
    public BeTreeNode(object node, List<BeControl> controls, ListNodeProperties listProperties, TreeNodePropertiesWithChildren<object> treeProperties)
    {
      Node = node;
      Controls = controls;
      ListProperties = listProperties;
      TreeProperties = treeProperties;
    }

    public object Node { get; }
    public List<BeControl> Controls { get; }
    public ListNodeProperties ListProperties { get; }

    /// <summary>Null for a list's node.</summary>
    public TreeNodePropertiesWithChildren<object> TreeProperties { get; }
  }
}
