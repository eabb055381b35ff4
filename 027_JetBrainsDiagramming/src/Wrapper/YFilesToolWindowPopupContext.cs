/*
 * A popup context that anchors a docking popup at a point on a yFiles graph control, with the
 * point given in world coordinates.
 */
using JetBrains.Annotations;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.UI.Extensions;
using yWorks.Canvas.Geometry.Structs;
using yWorks.yFiles.UI;

namespace JetBrains.Diagramming.Wrapper {
  public class YFilesToolWindowPopupContext : PopupWindowContext {
    private readonly GraphControl myGraphControl;
    private readonly PointD myCoords;

    public YFilesToolWindowPopupContext(GraphControl graphControl, [NotNull] Lifetime lifetime, [CanBeNull] IActionManager actionManager, PointD coords)
      : base(lifetime, actionManager) {
      myGraphControl = graphControl;
      myCoords = coords;
    }

    public override IPopupLayouter CreateLayouter(Lifetime lifetime) {
      // Converts the world point to view coordinates, then adds the control's top-left in screen
      // pixels. For example, view (50, 20) in a control at screen (300, 100) anchors at (350,
      // 120).
      PointD pos = myGraphControl.ToViewCoordinates(myCoords);
      var controlBounds = myGraphControl.GetElementBoundsInScreenPixels();
      var newLocation = new System.Windows.Point(controlBounds.TopLeft.X + pos.X, controlBounds.TopLeft.Y + pos.Y);
      var anchoring = new StaticAnchoringRect(lifetime, newLocation);

      return new DockingLayouter(lifetime, anchoring);
    }
  }
}
