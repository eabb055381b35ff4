/*
 * Checks which coverage group the profiler is told to collect into as task-runner and editor test
 * sessions pass through their events. Collect points the measure profiler's log variable at a
 * temporary file and runs the events. It returns the logged calls in order and clears the variable
 * and deletes the file even when the run throws.
 */
using System;
using System.IO;
using JetBrains.dotCover.UnitTesting.ClientController.New;
using JetBrains.Profiler.Api;
using JetBrains.ReSharper.TaskRunnerFramework;
using Xunit;

namespace JetBrains.dotCover.UnitTesting.ClientController.Tests
{
  public class ClientControllerTests
  {
    /// <summary>
    /// A finished task hands collection back to its nearest meaningful parent; the runner's own assembly task is
    /// not one, so past the fixture, and past the outermost task, data goes to the auxiliary group.
    /// </summary>
    [Fact]
    public void TaskRunnerCoverageGoesToTheGroupOfTheRunningMeaningfulTask()
    {
      // The assembly task is not meaningful and the fixture and test are. The trace goes Auxiliary
      // at session start, then each task as it starts. Finishing the test goes back to fixture,
      // and finishing the fixture goes to Auxiliary because assembly is skipped. Finishing
      // assembly goes to Auxiliary, and SaveData comes at session end.
      var calls = Collect(() =>
      {
        ITaskRunnerClientController controller = new ReSharperTaskRunnerClientController(null);
        var assembly = new RemoteTask("assembly", false);
        var fixture = new RemoteTask("fixture", true);
        var test = new RemoteTask("test", true);
        controller.OnSessionStarted();
        controller.OnTaskStarted(assembly);
        controller.OnTaskStarted(fixture);
        controller.OnTaskStarted(test);
        controller.OnTaskFinished(test);
        controller.OnTaskFinished(fixture);
        controller.OnTaskFinished(assembly);
        controller.OnSessionFinished();
      });

      Assert.Equal(new[]
      {
        "StartCollectingData Auxiliary", "StartCollectingData assembly", "StartCollectingData fixture", "StartCollectingData test",
        "StartCollectingData fixture", "StartCollectingData Auxiliary", "StartCollectingData Auxiliary", "SaveData"
      }, calls);
    }

    [Fact]
    public void UnityCoverageGoesToGroupsOfTheSession()
    {
      var calls = Collect(() =>
      {
        // Every group name is prefixed with the session name and a bar. A finished test returns
        // collection to the session's Auxiliary group.
        var controller = new UnityTestRunnerClientController("session");
        controller.OnSessionStarted();
        controller.OnTestStarted("test");
        controller.OnTestFinished();
        controller.OnSessionFinished();
      });

      Assert.Equal(new[] {"StartCollectingData session|Auxiliary", "StartCollectingData session|test", "StartCollectingData session|Auxiliary", "SaveData"}, calls);
    }

    private static string[] Collect(Action run)
    {
      var log = Path.GetTempFileName();
      // The variable is set before run so that every call made during it is written to the file.
      Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, log);
      try
      {
        run();
        return File.ReadAllLines(log);
      }
      finally
      {
        Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, null);
        File.Delete(log);
      }
    }
  }
}
