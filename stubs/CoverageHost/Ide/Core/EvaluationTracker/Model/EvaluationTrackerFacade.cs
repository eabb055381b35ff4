// Stand-in for the licence's evaluation tracking (the IDE's licensing, which counts the uses of a licensed feature
// during an evaluation): it can't be had. Plain: it counts the uses reported to it and grants nothing.
using JetBrains.dotCover.Ide.Core.EvaluationTracker.Model.Interface;

namespace JetBrains.dotCover.Ide.Core.EvaluationTracker.Model
{
  public class EvaluationTrackerFacade : IEvaluationTrackerFacade
  {
    private int myUses;

    public int Uses => myUses;

    public void FireEntityUsed() => System.Threading.Interlocked.Increment(ref myUses);
  }
}
