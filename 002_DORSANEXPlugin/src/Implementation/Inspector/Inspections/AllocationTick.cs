using Model = DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  /// <summary>
  /// An allocation tick of the stream with its call stack resolved: the node of the backtrace tree it
  /// ends at, and the frames.
  /// </summary>
  public class AllocationTick
  {
    public EtwStreamingDal.AllocationTick Tick;
    public BacktraceTree.Node BacktraceNode;
    public Model.StackTrace StackTrace;
  }
}
