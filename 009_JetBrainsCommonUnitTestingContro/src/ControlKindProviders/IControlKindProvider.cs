using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders
{
  /// <summary>
  /// Tells a profiling host how the profiler is controlled in each run of a launch.
  /// </summary>
  public interface IControlKindProvider
  {
    /// <summary>
    /// The settings of a registered run; Manual for a run that no provider claimed.
    /// </summary>
    ControlKindSettings GetSettings(IUnitTestRun run);

    /// <summary>
    /// Offers the launch's runs to the providers once its run strategies are configured.
    /// </summary>
    void RegisterLaunch(IUnitTestLaunch launch, ControlKindProviderMode mode);
  }
}
