/*
 * A split panel that shows a presentable item as its caption, painted by SplittedPainter. Owner is
 * the container that created it, and the painter reads that container's icon manager.
 */
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class SplittedPanel : SplitGroupPanel
  {
    /// <summary>
    /// Starts as an empty PresentableItem, so the painter has an item before anything is assigned.
    /// </summary>
    private IPresentableItem myPresentableItem = new PresentableItem();

    [CanBeNull] 
    public readonly SplittedContainer Owner;

    public SplittedPanel(SplittedContainer container) : base(container)
    {
      Owner = container;
    }

    protected override GroupObjectPainter CreatePainter()
    {
      return new SplittedPainter(this);
    }

    public IPresentableItem PresentableItem
    {
      get
      {
        return myPresentableItem;
      }
      set
      {
        myPresentableItem = value;
        // OnChanged runs after the assignment so the panel picks up the new caption.
        OnChanged();
      }
    }

    /// <summary>
    /// The caption is shown exactly when ShowCaption is set.
    /// </summary>
    protected override bool CanShowCaption
    {
      get
      {
        return ShowCaption;
      }
    }
  }
}
