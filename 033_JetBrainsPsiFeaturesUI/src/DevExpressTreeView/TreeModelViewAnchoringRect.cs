/*
 * Computes a rectangle anchored on a row of a TreeModelView so popups can be positioned against
 * it. It either tracks one fixed node, or, when built without a node, follows the focused node and
 * recomputes each time the selection changes. The row's data bounds are narrowed to the tooltip
 * area of a column cell or to the rich-text area of a presentable item. The rectangle becomes
 * empty whenever nothing can be measured. When the lifetime ends, the references are cleared,
 * after which UpdateAnchor does nothing and ClientToScreen throws.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using JetBrains.Application.Icons;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Controls.GenericTreeListView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.UI;
using JetBrains.UI.Controls.Utils;
using System.Drawing;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class TreeModelViewAnchoringRect : AnchoringRect
  {
    /// <summary>
    /// A null myViewNode means dynamic mode, in which the focused node is tracked instead of a
    /// fixed one.
    /// </summary>
    [CanBeNull] private TreeModelViewColumn myViewColumn;
    [CanBeNull] private TreeModelViewNode myViewNode;
    private TreeModelView myTreeModelView;
    private readonly IThemedIconManager myThemedIconManager;

    public TreeModelViewAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeModelView treeModelView, [NotNull] TreeModelViewNode node, [CanBeNull] TreeModelViewColumn column, [NotNull] IThemedIconManager themedIconManager) : this(lifetime, treeModelView, node, column, false, themedIconManager)
    {
    }

    public TreeModelViewAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeModelView treeModelView, [NotNull] TreeModelViewNode node, [NotNull]IThemedIconManager themedIconManager) : this(lifetime, treeModelView, node, null, false, themedIconManager)
    {
    }

    protected TreeModelViewAnchoringRect([NotNull] Lifetime lifetime, [NotNull] TreeModelView treeModelView, [CanBeNull] TreeModelViewNode viewNode, [CanBeNull] TreeModelViewColumn viewColumn, bool isNodeNullable, [NotNull]IThemedIconManager themedIconManager)
      : base(lifetime)
    {
      if (treeModelView == null)
        throw new ArgumentNullException("treeModelView");
      // Only CreateFromSelectionDynamic passes true here; the public constructors and
      // CreateFromNodeStatic reject a null node.
      if (!isNodeNullable && viewNode == null)
        throw new ArgumentNullException("viewNode");

      myTreeModelView = treeModelView;
      myViewNode = viewNode;
      myViewColumn = viewColumn;
      myThemedIconManager = themedIconManager;

      // Dropping the references at lifetime end signals termination through a null view, which
      // UpdateAnchor and ClientToScreen check for.
      myLifetime.AddAction(() =>
      {
        myTreeModelView = null;
        myViewNode = null;
        myViewColumn = null;
      });

      if (myViewNode == null)
      {
        // The bracket subscribes now and unsubscribes at lifetime end, and it is used only in
        // dynamic mode.
        myLifetime.AddBracket(() => { myTreeModelView.SelectionChanged += OnSelectionChanged; },
          () => { myTreeModelView.SelectionChanged -= OnSelectionChanged; });
      }

      // Computing once here gives Rectangle a value before any selection change occurs.
      UpdateAnchor();
    }

    [NotNull]
    public static Anchoring2D[] DefaultAnchoringDispositions
    {
      get
      {
        // A fresh array is built on every get, so a caller that modifies its copy affects no one
        // else.
        return new Anchoring2D[]
        {
          new Anchoring2D(Anchoring.NearInside, Anchoring.FarOutside),
          new Anchoring2D(Anchoring.NearInside, Anchoring.Center),
          new Anchoring2D(Anchoring.FarInside, Anchoring.FarInside),
        };
      }
    }

    private void UpdateAnchor()
    {
      if (myTreeModelView == null)
        return;

      // A fixed node takes priority, and otherwise the currently focused node is used; in dynamic
      // mode with no focus the rectangle is empty.
      TreeModelViewNode viewNode = myViewNode ?? myTreeModelView.FocusedNode;
      if (viewNode == null)
      {
        Rectangle.Value = default(Rect);
        return;
      }

      var rowInfo = myTreeModelView.ViewInfo.RowsInfo[viewNode];
      // A node without row info cannot be measured, so the anchor collapses to an empty rectangle.
      if (rowInfo == null)
      {
        Rectangle.Value = default(Rect);
        return;
      }

      Rectangle node = rowInfo.DataBounds;

      TreeModelView view = myTreeModelView;
      if (view != null && myViewColumn != null)
      {
        // In column mode the rectangle is limited to the cell renderer's tooltip area. A null cell
        // value or a missing renderer gives an empty rectangle rather than the full row.
        var value = viewNode.GetCellValue(myViewColumn);
        var renderer = value == null ? null : view.GetRenderer(value);
        if (renderer == null)
        {
          Rectangle.Value = default(Rect);
          return;
        }
        // Measuring needs a Graphics object, so a screen-based container is created and disposed
        // around each measurement.
        using (var gc = GraphicsContainer.FromScreen())
          node = renderer.GetToolTipRectangle(gc.Graphics, node, value, RenderParams.Empty);
      }
      else
      {
        var toolTipableViewItem = viewNode as IPresentableItem;
        // Without a column, a presentable node is narrowed to its rich-text area, including icons;
        // any other node keeps the full data bounds.
        if (toolTipableViewItem != null)
          using (var gc = GraphicsContainer.FromScreen())
            node = PresentableItemRenderer.GetRichTextRectangle(gc.Graphics, node, toolTipableViewItem, RenderParams.Empty, myThemedIconManager);
      }

      // The System.Drawing rectangle is converted to a WPF Rect, which is the type the Rectangle
      // property holds.
      Rectangle.Value = node.ToAvalonRect96();
    }

    public static TreeModelViewAnchoringRect CreateFromSelectionDynamic([NotNull] Lifetime lifetime, [NotNull] TreeModelView treeModelView, [NotNull] IThemedIconManager themedIconManager)
    {
      return new TreeModelViewAnchoringRect(lifetime, treeModelView, null, null, true, themedIconManager);
    }

    public static TreeModelViewAnchoringRect CreateFromNodeStatic(Lifetime lifetime, TreeModelView treeModelView,
      TreeModelViewNode viewNode, [NotNull] IThemedIconManager themedIconManager)
    {
      return new TreeModelViewAnchoringRect(lifetime, treeModelView, viewNode, null, false, themedIconManager);
    }

    [NotNull]
    public NestedAnchoringRect ClientToScreen([NotNull] Lifetime lifetime, [NotNull]IWindowsHookManager hookman)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (hookman == null) throw new ArgumentNullException("hookman");

      // After the lifetime ends the view is null, so a terminated anchor cannot be nested.
      if (myTreeModelView == null)
        throw new ObjectDisposedException(GetType().AssemblyQualifiedName);
      // The intersection ends as soon as either this anchor's lifetime or the caller's ends. It
      // pairs this rectangle with one for the tree view's window, so the rectangle can be placed
      // on screen.
      var intersectionLifetime = DataFlow.Lifetimes.CreateIntersection(myLifetime, lifetime);
      return new NestedAnchoringRect(intersectionLifetime, this,
        new WindowAnchoringRect(intersectionLifetime, myTreeModelView, hookman));
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      UpdateAnchor();
    }
  }
}
