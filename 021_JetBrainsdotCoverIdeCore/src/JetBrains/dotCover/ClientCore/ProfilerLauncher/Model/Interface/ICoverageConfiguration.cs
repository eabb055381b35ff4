using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Configuration.Options;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface
{
  public enum ConfigurationContext
  {
    /// <summary>
    /// The profiler starts the program itself.
    /// </summary>
    ActivateStandalone
  }

  /// <summary>
  /// Which child processes are covered too; null covers them all.
  /// </summary>
  public class ProcessFilterSet
  {
  }

  /// <summary>
  /// What the coverage profiler is started with.
  /// </summary>
  public interface ICoverageConfiguration
  {
    void SetStandaloneArgument(string executable, string arguments, string workingDirectory, bool profileChildProcesses,
      ProcessFilterSet processFilters, bool createNoWindow, bool redirectOutput, bool runElevated);

    void SetControlKindSettings(ControlKind controlKind, string remoteEndPoint);

    /// <summary>
    /// Seconds after the profiled process is gone when profiling ends by itself; null waits.
    /// </summary>
    void SetFinishProfilingAutomaticallyTimeout(int? seconds);

    void SetSymbolSearchPolicy(bool searchSymbolServers, bool searchNearModules, bool searchSystemPaths);

    void SetSymbolSearchPaths(IEnumerable<string> paths);

    void SetAttributeFilters(AttributeFilterSet attributeFilters);

    void SetFilters(CoverageFilterSet coverageFilters);

    void SetUseNativeImages(bool useNativeImages);

    void SetAdditionalEnvironmentVariables(IDictionary<string, string> variables);
  }

  public interface IConfigurationFactory
  {
    ICoverageConfiguration CreateConfiguration(ConfigurationContext context);
  }

  /// <summary>
  /// Applies the user's coverage options to a configuration.
  /// </summary>
  public interface IConfiguratorFacade
  {
    void Configure(ICoverageConfiguration configuration);
  }
}
