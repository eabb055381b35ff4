// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.ITaskRunnerHostController): the
// host's side of a launch's runs. The framework prepares each run with it, asks which client controller the test
// runner loads, and has it start the runner process that the run strategy describes. Plain.
using System.Diagnostics;
using System.Threading.Tasks;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface ITaskRunnerHostController
  {
    string HostId { get; }

    /// <summary>A faulted task fails the run.</summary>
    Task PrepareForRun(IUnitTestRun run);

    /// <summary>The controller the runner creates in its process and calls as tests run; null for none.</summary>
    ClientControllerInfo GetClientControllerInfo(IUnitTestRun run);

    /// <summary>Completes when the runner process has started; a faulted task fails the run.</summary>
    Task StartProcess(IUnitTestRun run, ProcessStartInfo startInfo);
  }
}
