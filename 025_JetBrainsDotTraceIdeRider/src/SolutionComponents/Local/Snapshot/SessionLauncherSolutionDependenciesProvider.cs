/*
 * When the solution component starts up, it registers the host and the snapshot activator with the
 * session launcher for the solution's lifetime.
 */
using JetBrains.Lifetimes;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class SessionLauncherSolutionDependenciesProvider
  {
    public SessionLauncherSolutionDependenciesProvider(Lifetime lifetime,
      RiderSessionLauncher sessionLauncher,
      RiderDotTraceHost host, ISnapshotActivator snapshotActivator)
    {
      sessionLauncher.RegisterSolutionDependencies(lifetime, host, snapshotActivator);
    }
  }
}
