using System;
using yWorks.Canvas;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Model;

namespace JetBrains.Diagramming.Wrapper
{

  /// <summary>
  /// Provides an event that indicates graph items being hovered over by the mouse.
  /// </summary>
  public class ItemHoverInputMode : AbstractConcurrentInputMode
  {

    /// <summary>
    /// By default every kind of graph item can trigger a hover.
    /// </summary>
    public ItemHoverInputMode()
    {
      HoverItems = GraphItemTypes.Node | GraphItemTypes.Edge | GraphItemTypes.NodeLabel | GraphItemTypes.EdgeLabel | GraphItemTypes.Port |
                   GraphItemTypes.Bend;
    }

    private IModelItem hoverItem;
    private GraphControl graphControl;

    public event MouseHoverEvent ItemHover;

    public GraphItemTypes HoverItems { get; set; }

    /// <summary>
    /// Works only on a GraphControl, because hit testing uses its GraphModelManager.
    /// </summary>
    public override void Install(IInputModeContext context)
    {
      base.Install(context);

      if (Canvas is GraphControl) {
        graphControl = (GraphControl) Canvas;
      }
      else {
        throw new Exception("Canvas is not a GraphControl!");
      }

      Canvas.Mouse2DMoved += OnMouseMove;
    }

    /// <summary>
    /// When a mouse button is pressed, the current hover is cleared and reported once with a null
    /// item.
    /// </summary>
    private void OnMouseMove(object sender, Mouse2DEventArgs me)
    {
      if (me.Buttons != MouseButtons.None) {
        if (hoverItem != null) {
          OnMouseHover(null, hoverItem);
          hoverItem = null;
        }
        return;
      }

      var iter = graphControl.GraphModelManager.EnumerateHits(me.Location);
      IModelItem item = null;
      // The first hit whose type is in HoverItems is used. An event fires only when the hovered
      // item changes.
      while (iter.MoveNext() && item == null) {
        var current = iter.Current;

        if (HoverItems.Is(current)) {
          if (item == null) {
            item = current;
          }
        }
      }

      if (!ReferenceEquals(hoverItem, item)) {
        OnMouseHover(item, hoverItem);
        hoverItem = item;
      }
    }

    private void OnMouseHover(IModelItem modelItem, IModelItem oldItem)
    {
      var handler = ItemHover;
      if (handler != null)
      {
        handler(this, new MouseHoverEventArgs(modelItem, oldItem));
      }
    }
  }

  /// <summary>
  /// Event argument of the mouse enter and leave event.
  /// </summary>
  public class MouseHoverEventArgs : EventArgs
  {
    public MouseHoverEventArgs(IModelItem modelItem, IModelItem oldItem)
    {
      Item = modelItem;
      OldItem = oldItem;
    }

    /// <summary>
    /// Gets the currently hovered item.
    /// </summary>
    /// <value>The item.</value>
    [yWorks.Support.Annotations.CanBeNull]
    public IModelItem Item { get; private set; }

    /// <summary>
    /// Gets the item that was hovered prior to the current event.
    /// </summary>
    /// <value>The old item.</value>
    [yWorks.Support.Annotations.CanBeNull]
    public IModelItem OldItem { get; private set; }
  }
}
