// Stand-in for the IDE's unit-test framework (a launch and its runs): the host makes a launch for a host provider in a
// solution, with its runs, each with its elements, strategy and runtime, and sets the outcome. Plain data.
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Strategy;

namespace JetBrains.ReSharper.UnitTestFramework.Launch
{
  public class UnitTestRun : IUnitTestRun
  {
    public UnitTestRun(string id, UnitTestLaunch launch, IUnitTestRunStrategy runStrategy, IRuntimeEnvironment runtimeEnvironment,
      IReadOnlyCollection<IUnitTestElement> elements)
    {
      Id = id;
      Launch = launch;
      RunStrategy = runStrategy;
      RuntimeEnvironment = runtimeEnvironment;
      Elements = elements;
    }

    public string Id { get; }
    public Lifetime Lifetime => Launch.Lifetime;
    public IUnitTestLaunch Launch { get; }
    public IUnitTestRunStrategy RunStrategy { get; }
    public IRuntimeEnvironment RuntimeEnvironment { get; }
    public IReadOnlyCollection<IUnitTestElement> Elements { get; }

    /// <summary>The host's controller that the run was prepared with.</summary>
    public ITaskRunnerHostController HostController { get; set; }

    /// <summary>The runner's task of an element of the run, named by the element's id; null for another element.</summary>
    public TaskRunnerFramework.RemoteTask GetRemoteTask(IUnitTestElement element) =>
      System.Linq.Enumerable.Contains(Elements, element) ? new TaskRunnerFramework.RemoteTask(element.Id.Id, true) : null;
  }
}
