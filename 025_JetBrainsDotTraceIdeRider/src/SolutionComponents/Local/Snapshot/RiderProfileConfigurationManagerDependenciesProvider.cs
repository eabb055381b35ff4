/*
 * Creates no state of its own: it hands the solution's lifetime and the host to the active profile
 * configuration when the solution component starts up.
 */
using JetBrains.Lifetimes;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Snapshot
{
  [SolutionComponent]
  public class RiderProfileConfigurationManagerDependenciesProvider
  {
    public RiderProfileConfigurationManagerDependenciesProvider(Lifetime lifetime,
      RiderActiveProfileConfiguration sessionLauncher,
      RiderDotTraceHost host)
    {
      sessionLauncher.RegisterSolutionDependencies(lifetime, host);
    }
  }
}
