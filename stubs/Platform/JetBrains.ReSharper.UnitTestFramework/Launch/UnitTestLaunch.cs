// Stand-in for the IDE's unit-test framework (a launch and its runs): the host makes a launch for a host provider in a
// solution, with its runs, each with its elements, strategy and runtime, and sets the outcome. Plain data.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework.Launch
{
  public class UnitTestLaunch : IUnitTestLaunch
  {
    private readonly List<IUnitTestRun> myRuns = new List<IUnitTestRun>();

    public UnitTestLaunch(Lifetime lifetime, string id, ISolution solution, IHostProvider hostProvider)
    {
      Lifetime = lifetime;
      Id = id;
      Solution = solution;
      HostProvider = hostProvider;
      StageStatus = new Property<UnitTestLaunchStageStatus>(lifetime, "UnitTestLaunch.StageStatus", UnitTestLaunchStageStatus.None);
    }

    public string Id { get; }
    public Lifetime Lifetime { get; }
    public ISolution Solution { get; }
    public IHostProvider HostProvider { get; }
    public IProperty<UnitTestLaunchStageStatus> StageStatus { get; }
    public IReadOnlyCollection<IUnitTestRun> Runs => myRuns;
    public ILaunchOutput Output { get; } = new LaunchOutput();
    public bool AreTestsCanceled { get; set; }
    public bool AreTestsFailed { get; set; }

    /// <summary>The session the launch runs tests of.</summary>
    public Session.IUnitTestSession Session { get; set; }

    public UnitTestRun AddRun(string id, IUnitTestRunStrategy runStrategy, IRuntimeEnvironment runtimeEnvironment, params IUnitTestElement[] elements)
    {
      var run = new UnitTestRun(id, this, runStrategy, runtimeEnvironment, elements);
      myRuns.Add(run);
      return run;
    }
  }
}
