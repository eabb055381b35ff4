// Stand-in for the IDE platform's tree models (JetBrains.Application.UI.TreeModels.TreeModelNode, TreeModelNodeBase,
// TreeSection, TreeSeparator): a node of a tree model with its data value, parent and children, and the data values
// of section captions and separators.
using System.Linq;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;

namespace JetBrains.Application.UI.TreeModels
{
  public abstract class TreeModelNode
  {
    public abstract TreeModel Model { get; }
    public abstract TreeModelNode Parent { get; }
    public abstract object DataValue { get; }
    public abstract IBindableCollection<TreeModelNode> ChildrenUnsorted { get; }

    public virtual IBindableView<TreeModelNode> Children => new BindableView<TreeModelNode>(ChildrenUnsorted);
    public virtual bool HasChildren => ChildrenUnsorted.Any();

    public override string ToString() => DataValue?.ToString() ?? "";
  }

  public abstract class TreeModelNodeBase : TreeModelNode
  {
    private readonly TreeModel myModel;
    private readonly TreeModelNode myParent;
    private readonly object myDataValue;

    protected TreeModelNodeBase(TreeModel model, TreeModelNode parent, object dataValue)
    {
      myModel = model;
      myParent = parent;
      myDataValue = dataValue;
    }

    public override TreeModel Model => myModel;
    public override TreeModelNode Parent => myParent;
    public override object DataValue => myDataValue;
  }

  /// <summary>The data value of a node that heads a section of the tree.</summary>
  public class TreeSection
  {
    public TreeSection(string caption) { Caption = caption; }
    public string Caption { get; }
    public override string ToString() => Caption;
  }

  /// <summary>The data value of a node that separates parts of the tree.</summary>
  public class TreeSeparator
  {
    public TreeSeparator(string caption) { Caption = caption; }
    public string Caption { get; }
    public override string ToString() => Caption;
  }
}
