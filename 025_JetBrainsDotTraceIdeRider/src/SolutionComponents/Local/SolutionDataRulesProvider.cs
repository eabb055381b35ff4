/*
 * Registers this component with the Rider data-rule provider as a per-solution provider for the
 * solution's lifetime. Taking RiderDotTraceActionsSender as a constructor dependency makes the
 * container create that component too, so the dotTrace action groups are sent whenever this one
 * loads.
 */
using JetBrains.Common.Util.Shell;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.Actions;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
  [SolutionComponent]
  public class SolutionDataRulesProvider : RiderBeControlsDataRuleProvider, IRiderDataRuleProviderPerSolution
  {
    public SolutionDataRulesProvider(Lifetime lifetime, RiderDataRuleProvider riderDataRuleProvider, RiderDotTraceActionsSender forceThisComponentToLoad) //hack: forceThisComponentToLoad 
    {
      riderDataRuleProvider.AddSolutionDataRuleProvider(lifetime, this);
    }
  }
}
