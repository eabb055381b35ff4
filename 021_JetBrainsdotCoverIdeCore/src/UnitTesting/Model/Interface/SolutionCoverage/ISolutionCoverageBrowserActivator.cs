using JetBrains.DataFlow;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  public interface ISolutionCoverageBrowserActivator
  {
    /// <summary>
    /// Fires when a coverage run ended with failed or cancelled tests, so the coverage browser should be shown.
    /// </summary>
    ISimpleSignal ActivationRequested { get; }
  }
}
