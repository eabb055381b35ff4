// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList.Nodes): a node of the tree list and the collection
// that holds a level's nodes. Values are kept by the tree list's data, per node id and column.
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraTreeList.Nodes
{
  public class TreeListNode
  {
    private readonly TreeListNodes myOwner;
    private readonly TreeListNodes myNodes;
    private bool myExpanded;
    private bool myHasChildren;

    public TreeListNode(int id, TreeListNodes owner)
    {
      Id = id;
      myOwner = owner;
      myNodes = new TreeListNodes(owner?.TreeList, this);
    }

    public int Id { get; }
    public TreeListNodes Owner => myOwner;
    public TreeListNodes Nodes => myNodes;
    public TreeList TreeList => myOwner?.TreeList;
    public TreeListNode ParentNode => myOwner?.ParentNode;
    public object Tag { get; set; }
    public int StateImageIndex { get; set; } = -1;
    public bool Visible { get; set; } = true;

    public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;

    /// <summary>Set explicitly for nodes whose children come later; otherwise whether any child is there.</summary>
    public bool HasChildren
    {
      get => myHasChildren || myNodes.Count > 0;
      set => myHasChildren = value;
    }

    public bool Expanded
    {
      get => myExpanded;
      set
      {
        if (myExpanded == value) return;
        if (TreeList == null) { myExpanded = value; return; }
        TreeList.ChangeExpanded(this, value, () => myExpanded = value);
      }
    }

    public bool Focused => TreeList != null && TreeList.FocusedNode == this;
    public bool Selected
    {
      get => TreeList != null && TreeList.Selection.Contains(this);
      set
      {
        if (TreeList == null) return;
        if (value) TreeList.Selection.Add(this);
        else TreeList.Selection.Remove(this);
      }
    }

    public object this[object columnId]
    {
      get => GetValue(columnId);
      set => SetValue(columnId, value);
    }

    public object GetValue(object columnId) => TreeList?.Data.GetValue(Id, TreeList.ColumnKey(columnId));

    public void SetValue(object columnId, object value) => TreeList?.SetNodeValue(this, columnId, value);

    public string GetDisplayText(object columnId) => TreeList?.GetNodeDisplayText(this, columnId) ?? "";

    public TreeListNode FirstNode => myNodes.Count > 0 ? myNodes[0] : null;
    public TreeListNode LastNode => myNodes.Count > 0 ? myNodes[myNodes.Count - 1] : null;

    public TreeListNode PrevNode
    {
      get
      {
        var index = myOwner?.IndexOf(this) ?? -1;
        return index > 0 ? myOwner[index - 1] : null;
      }
    }

    public TreeListNode NextNode
    {
      get
      {
        var index = myOwner?.IndexOf(this) ?? -1;
        return index >= 0 && index + 1 < myOwner.Count ? myOwner[index + 1] : null;
      }
    }

    public void ExpandAll()
    {
      Expanded = true;
      foreach (TreeListNode node in myNodes) node.ExpandAll();
    }
  }

  public class TreeListNodes : IEnumerable
  {
    // Read by name through reflection by the callers (a pool of reused nodes removes children from it directly).
    private readonly ArrayList nodes = new ArrayList();

    public TreeListNodes(TreeList treeList) : this(treeList, null) { }

    public TreeListNodes(TreeList treeList, TreeListNode parentNode)
    {
      TreeList = treeList;
      ParentNode = parentNode;
    }

    public TreeList TreeList { get; }
    public TreeListNode ParentNode { get; }
    public int Count => nodes.Count;
    public TreeListNode this[int index] => (TreeListNode) nodes[index];
    public TreeListNode FirstNode => Count > 0 ? this[0] : null;
    public TreeListNode LastNode => Count > 0 ? this[Count - 1] : null;

    public int IndexOf(TreeListNode node) => nodes.IndexOf(node);
    public bool Contains(TreeListNode node) => nodes.Contains(node);

    public TreeListNode Add(object nodeData) => TreeList.AppendNode(nodeData, ParentNode);

    internal void AddNode(TreeListNode node) => nodes.Add(node);
    internal void RemoveNode(TreeListNode node) => nodes.Remove(node);

    public void Remove(TreeListNode node) => TreeList.DeleteNode(node);

    public void Clear()
    {
      foreach (var node in new ArrayList(nodes)) TreeList.DeleteNode((TreeListNode) node);
    }

    public IEnumerator GetEnumerator() => nodes.GetEnumerator();
  }
}
