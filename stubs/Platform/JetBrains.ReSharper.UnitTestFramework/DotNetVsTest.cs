// Stand-in for the IDE's .NET (vstest) unit-test support (JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest):
// the hook that may edit a run's runsettings before the host hands them to vstest, and the marker of runtimes that
// need an in-process data collector to be profiled. Plain.
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest
{
  public interface IRunSettingsPostProcessor
  {
    string ProcessRunSettings(IUnitTestRun run, string runSettings);
  }

  public interface IRequireInProcDataCollectorForProfiling
  {
  }
}
