/*
 * Fetches the dotTrace protocol host of the current solution once, at construction, and exposes it
 * through RdHost.
 */
using JetBrains.ReSharper.Host.Features;
using JetBrains.ProjectModel;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
  [SolutionComponent]
  public class RiderDotTraceHost
  {
    public RiderDotTraceHost(SolutionModel solutionModel) => RdHost = solutionModel.GetCurrentSolution().GetDotTraceHost();

    public DotTraceHost RdHost { get; }
  }
}
