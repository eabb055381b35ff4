/*
 * Wraps orthogonal edge-path cleanup after a segment drag so that any exception from the base
 * cleanup is logged rather than propagated.
 */
using JetBrains.Util.Logging;
using yWorks.Canvas.Drawing;
using yWorks.yFiles.UI.Input;
using yWorks.yFiles.UI.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  class MyOrthogonalEdgeEditingContext : DraggingOrthogonalSegmentEditingContext
  {
    protected override void CleanUpEdgePath(IGraph graph, IEdge modifiedEdge)
    {
      try
      {
        base.CleanUpEdgePath(graph, modifiedEdge);
      }
      catch (System.Exception ex)
      {
        // Only the inner exception is passed to the log message; the exception is swallowed and
        // the drag ends normally.
        Logger.LogMessage("Exception occurred while reparenting, {0}", ex.InnerException);
      }
    }
  }
}
