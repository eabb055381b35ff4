// Stand-in for the native coverage profiler's configuration. Plain: it keeps what the launch and its description take;
// the other settings change nothing here.
using System.Collections.Generic;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Configuration.Options;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model
{
  public class CoverageConfiguration : ICoverageConfiguration
  {
    public string Executable { get; private set; }
    public string Arguments { get; private set; }
    public string WorkingDirectory { get; private set; }
    public ControlKind ControlKind { get; private set; }
    public CoverageFilterSet CoverageFilters { get; private set; }
    public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

    /// <summary>
    /// Only the executable, arguments and working directory are kept. Child-process profiling,
    /// process filters, window, redirection and elevation are dropped, so the launch always runs
    /// the process windowless, unredirected and unelevated.
    /// </summary>
    public void SetStandaloneArgument(string executable, string arguments, string workingDirectory, bool profileChildProcesses,
      ProcessFilterSet processFilters, bool createNoWindow, bool redirectOutput, bool runElevated)
    {
      Executable = executable;
      Arguments = arguments;
      WorkingDirectory = workingDirectory;
    }

    public void SetControlKindSettings(ControlKind controlKind, string remoteEndPoint) => ControlKind = controlKind;

    public void SetFinishProfilingAutomaticallyTimeout(int? seconds)
    {
    }

    public void SetSymbolSearchPolicy(bool searchSymbolServers, bool searchNearModules, bool searchSystemPaths)
    {
    }

    public void SetSymbolSearchPaths(IEnumerable<string> paths)
    {
    }

    public void SetAttributeFilters(AttributeFilterSet attributeFilters)
    {
    }

    public void SetFilters(CoverageFilterSet coverageFilters) => CoverageFilters = coverageFilters;

    public void SetUseNativeImages(bool useNativeImages)
    {
    }

    public void SetAdditionalEnvironmentVariables(IDictionary<string, string> variables)
    {
      foreach (var variable in variables)
        EnvironmentVariables[variable.Key] = variable.Value;
    }

    public override string ToString() => $"{Executable} {Arguments} (control {ControlKind}; filters {CoverageFilters})";
  }
}
