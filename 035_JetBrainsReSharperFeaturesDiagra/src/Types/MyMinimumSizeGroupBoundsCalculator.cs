/*
 * Widens the bounds of a group node so that its second label fits with a margin, keeping the group
 * centred horizontally; height and vertical position come from the default calculation.
 */
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Layout;
using yWorks.yFiles.Layout.Grouping;
using yWorks.yFiles.Util.Geom;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  public class MyMinimumSizeGroupBoundsCalculator : DefaultGroupBoundsCalculator
  {
    public override Rectangle2D CalculateBounds(LayoutGraph graph, Node groupNode, NodeList children) {
      var rect=base.CalculateBounds(graph,groupNode, children);
      var labels=graph.GetLabelLayout(groupNode);
      double wantedWidth;
      // With fewer than two labels, the wanted width equals the default width, so the group is
      // left unchanged.
      if (labels.Length<2) wantedWidth=rect.Width;
      else
      {
        var secondLabel=(ILabelLayout)labels[1];
        var labelBox=(YRectangle)secondLabel.Box;
        wantedWidth=labelBox.Width+100;
      }
      var x = rect.X;
      var width = System.Math.Max(wantedWidth, rect.Width);
      // Example: a default width of 80 and a label box of 60 give a wanted width of 160. The width
      // becomes 160, and x moves left by 40 so the centre stays in place.
      if (wantedWidth > rect.Width) x -= (width - rect.Width)/2;
      return new Rectangle2D.Double(x, rect.Y, width, rect.Height);
    }
  }
}
