namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using JetBrains.Application;
  using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;

  /// <summary>
  /// The options of covering a test runner: symbols are looked for beside the modules only, without native images,
  /// and profiling ends with the runner.
  /// </summary>
  [ShellComponent]
  public class ConfiguratorFacade : IConfiguratorFacade
  {
    public void Configure(ICoverageConfiguration configuration)
    {
      configuration.SetSymbolSearchPolicy(false, true, false);
      configuration.SetUseNativeImages(false);
      configuration.SetFinishProfilingAutomaticallyTimeout(1);
    }
  }
}
