/*
 * Supplies the scheduler that the solution coverage synchronizers queue cumulative snapshot
 * updates on. It is created on first use and tied to the solution lifetime.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageThreading : ISolutionCoverageThreading
  {
    private readonly Lazy<TaskScheduler> myCumulativeSnapshotTasksScheduler;

    public SolutionCoverageThreading(Lifetime lifetime, [NotNull] IThreading threading)
    {
      // Every caller gets the same SingleThreadExecutor instance, so the element and filter
      // synchronizers share one queue instead of each having its own.
      myCumulativeSnapshotTasksScheduler = new Lazy<TaskScheduler>(
        () => new SingleThreadExecutor(lifetime, threading.Tasks, "CumulativeCoverageSnapshotTasksScheduler"));
    }

    public TaskScheduler CumulativeSnapshotTasksScheduler => myCumulativeSnapshotTasksScheduler.Value;
  }
}
