using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.UI.TreeModels;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// A row of a <see cref="TreeModelView"/>: the view node that shows one model node, its cell values by column, and
  /// whether it still belongs to the view (a node swept by a rebuild is no longer valid).
  /// </summary>
  public class TreeModelViewNode : TreeListNode
  {
    private bool myValid = true;

    public TreeModelViewNode(int id, TreeListNodes owner) : base(id, owner)
    {
    }

    public TreeModelView TreeModelView
    {
      get { return (TreeModelView) TreeList; }
    }

    /// <summary>
    /// A node that may not be collapsed, such as a top-level node of a view without root lines.
    /// </summary>
    public bool AlwaysExpanded { get; set; }

    /// <summary>
    /// False once the view has swept the node; its model mapping is gone then.
    /// </summary>
    public bool Valid
    {
      get { return myValid; }
    }

    public void Invalidate()
    {
      myValid = false;
    }

    public object GetCellValue(TreeModelViewColumn column)
    {
      return GetValue(column);
    }

    public TreeModelNode ToModel()
    {
      return TreeModelView.ViewToModel(this);
    }

    public override string ToString()
    {
      var view = TreeModelView;
      return view == null || view.Columns.Count == 0 ? base.ToString() : GetDisplayText(view.Columns[0]);
    }
  }
}
