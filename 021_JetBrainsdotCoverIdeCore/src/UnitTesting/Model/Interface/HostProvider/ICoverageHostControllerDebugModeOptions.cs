using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider
{
  public interface ICoverageHostControllerDebugModeOptions
  {
    /// <summary>
    /// Keep the raw coverage snapshots of runs after their data has been added to the cumulative snapshot.
    /// </summary>
    bool KeepIntermediateData { get; }
  }

  [SolutionComponent]
  public class DefaultCoverageHostControllerDebugModeOptions : ICoverageHostControllerDebugModeOptions
  {
    public bool KeepIntermediateData => false;
  }
}
