namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  public interface IPreloadedCoverageTaskRunnersPool
  {
    /// <summary>
    /// A runner started earlier for the configuration's framework and platform, or null when none is ready; a runner
    /// is handed out once, and the next one is started in its place.
    /// </summary>
    IPreloadedCoverageTaskRunner TryTake(PreloadedCoverageTaskRunnerConfiguration configuration);
  }
}
