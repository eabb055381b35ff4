using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Application.AbstractTreeBuilder;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.UI;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// A node of a <see cref="DevExpressTreeControl"/>: the rich text and icons its painter draws, an optional row
  /// colour, and its place in the abstract tree that a tree builder fills.
  /// </summary>
  public class DevExpressTreeNode : TreeListNode, IAbstractTreeNode, ITreeCellPresentation
  {
    private readonly PresentableItemImageCollection myImages = new PresentableItemImageCollection();
    private RichText myRichText = new RichText();
    private Size? myRichTextSize;

    public DevExpressTreeNode(int id, TreeListNodes owner) : base(id, owner)
    {
      RowBackColor = Color.Empty;
    }

    public DevExpressTreeControl DevExpressTreeControl
    {
      get { return (DevExpressTreeControl) TreeList; }
    }

    public RichText RichText
    {
      get { return myRichText; }
      set
      {
        myRichText = value ?? new RichText();
        myRichTextSize = null;
        if (TreeList != null)
          TreeList.LayoutChanged();
      }
    }

    public PresentableItemImageCollection Images
    {
      get { return myImages; }
    }

    /// <summary>
    /// The row's own background; <see cref="Color.Empty"/> uses the tree's row colour.
    /// </summary>
    public Color RowBackColor { get; set; }

    /// <summary>
    /// Whether the node is still in its tree: held by its level's nodes, under a parent that is itself valid.
    /// </summary>
    public virtual bool IsValid
    {
      get
      {
        if (Owner == null || !Owner.Contains(this))
          return false;
        var parent = ParentNode as DevExpressTreeNode;
        return parent == null || parent.IsValid;
      }
    }

    DevExpressTreeNode ITreeCellPresentation.Node
    {
      get { return this; }
    }

    public Size GetRichTextSize(Graphics graphics, RenderParams renderParams)
    {
      if (myRichTextSize == null)
        myRichTextSize = myRichText.GetSize(graphics, renderParams);
      return myRichTextSize.Value;
    }

    /// <summary>
    /// Forgets what was measured and shown for the node before it is reused for other content.
    /// </summary>
    public void ResetNodeState()
    {
      myRichTextSize = null;
      RowBackColor = Color.Empty;
      Visible = true;
    }

    public virtual IAbstractTreeNode Parent
    {
      get
      {
        var control = DevExpressTreeControl;
        var parent = (IAbstractTreeNode) ParentNode;
        // Top-level nodes hang under a hidden root when the control has one.
        if (parent == null && control != null && !control.RootNodeVisible && control.Root != this)
          return control.Root;
        return parent;
      }
    }

    public virtual IEnumerable<IAbstractTreeNode> Children
    {
      get { return Nodes.Cast<IAbstractTreeNode>(); }
    }

    bool IAbstractTreeNode.Expanded
    {
      get { return AbstractExpanded; }
      set { AbstractExpanded = value; }
    }

    protected virtual bool AbstractExpanded
    {
      get { return Expanded; }
      set { Expanded = value; }
    }

    public override string ToString()
    {
      return myRichText.Text;
    }
  }

  /// <summary>
  /// The root of a tree control whose root is not shown: it is no row itself, and its children are the control's
  /// top-level nodes.
  /// </summary>
  public class DevExpressHiddenRootNode : DevExpressTreeNode
  {
    private readonly TreeListNodes myTopLevel;

    public DevExpressHiddenRootNode(int id, TreeListNodes owner) : base(id, new TreeListNodes(owner.TreeList))
    {
      myTopLevel = owner;
    }

    protected override bool AbstractExpanded
    {
      get { return true; }
      set { }
    }

    public override bool IsValid
    {
      get { return true; }
    }

    public override IAbstractTreeNode Parent
    {
      get { return null; }
    }

    public override IEnumerable<IAbstractTreeNode> Children
    {
      get { return myTopLevel.Cast<IAbstractTreeNode>(); }
    }
  }
}
