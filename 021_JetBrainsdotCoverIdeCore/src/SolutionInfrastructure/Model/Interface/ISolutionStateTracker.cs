using JetBrains.DataFlow;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.SolutionInfrastructure.Model.Interface
{
  public interface ISolutionStateTracker
  {
    /// <summary>
    /// Fires with each solution once it is open.
    /// </summary>
    ISignal<ISolution> AfterSolutionOpened { get; }
  }
}
