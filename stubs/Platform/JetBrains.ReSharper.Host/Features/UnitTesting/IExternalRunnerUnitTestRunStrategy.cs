// Stand-in for the IDE back end's unit-test run strategies (JetBrains.ReSharper.Host.Features.UnitTesting
// .IExternalRunnerUnitTestRunStrategy): a strategy whose tests run in a program the IDE didn't start (the Unity
// editor), which tells that program's process.
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  public interface IExternalRunnerUnitTestRunStrategy : IUnitTestRunStrategy
  {
    /// <summary>The runner's process id; null when it isn't running.</summary>
    int? TryGetRunnerProcessId();
  }
}
