/*
 * Keeps the profiling launcher's can-start flag the inverse of the host's DisableProfiling value,
 * and updates it on every change for the solution's lifetime.
 */
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class CanStartProfilingProvider
  {
    public CanStartProfilingProvider(Lifetime lifetime, ICanStartProfilingFacade sessionLauncher, RiderDotTraceHost host)
    {
      host.RdHost.DisableProfiling.Advise(lifetime, t => sessionLauncher.SetCanStart(!t));
    }
  }
}
