// Stand-in for the IDE's unit-test framework launch model (JetBrains.ReSharper.UnitTestFramework.Launch): a launch
// of one or more runs, each with its strategy and runtime environment. Plain: the host creates and fills these.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.UnitTestFramework.Launch
{
  public enum UnitTestLaunchStageStatus
  {
    None,
    ConfigureRunStrategy,
    Completed,
  }

  public interface IUnitTestLaunch
  {
    Lifetime Lifetime { get; }
    IProperty<UnitTestLaunchStageStatus> StageStatus { get; }
    IReadOnlyCollection<IUnitTestRun> Runs { get; }
    ILaunchOutput Output { get; }
    ISolution Solution { get; }
  }

  /// <summary>The launch's output pane.</summary>
  public interface ILaunchOutput
  {
    void Error(string message);
  }

  public interface IUnitTestRun
  {
    string Id { get; }
    Lifetime Lifetime { get; }
    IUnitTestLaunch Launch { get; }
    IUnitTestRunStrategy RunStrategy { get; }
    IRuntimeEnvironment RuntimeEnvironment { get; }
  }

  /// <summary>The runtime a run's tests execute in (framework, .NET, Mono).</summary>
  public interface IRuntimeEnvironment
  {
    TargetFrameworkId TargetFrameworkId { get; }
  }

  public interface IGroupIdGenerator
  {
  }

  public interface IGroupIdGeneratorFactory
  {
    IGroupIdGenerator TryCreate(IUnitTestRun run);
  }
}
