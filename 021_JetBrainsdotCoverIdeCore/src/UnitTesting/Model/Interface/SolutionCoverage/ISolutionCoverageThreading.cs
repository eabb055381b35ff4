using System.Threading.Tasks;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  public interface ISolutionCoverageThreading
  {
    /// <summary>
    /// Runs the updates of the cumulative snapshot one at a time, in order.
    /// </summary>
    TaskScheduler CumulativeSnapshotTasksScheduler { get; }
  }
}
