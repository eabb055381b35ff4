using System;
using System.IO;
using JetBrains.Profiler.Api;
using JetBrains.ReSharper.TaskRunnerFramework;
using Xunit;

namespace JetBrains.dotTrace.UnitTesting.ClientController.Tests
{
  public class PerformanceTaskRunnerClientControllerTests
  {
    /// <summary>
    /// The runner's own assembly task is not meaningful: data is collected from the first meaningful task to the
    /// end of the last one that runs beside it, then again for the next such group.
    /// </summary>
    [Fact]
    public void DataIsCollectedForEachMeaningfulTaskGroup()
    {
      var log = Path.GetTempFileName();
      Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, log);
      ITaskRunnerClientController controller = new PerformanceTaskRunnerClientController(null);
      var assembly = new RemoteTask("assembly", false);
      var fixture = new RemoteTask("fixture", true);
      var test = new RemoteTask("test", true);
      var other = new RemoteTask("other fixture", true);

      controller.OnSessionStarted();
      controller.OnTaskStarted(assembly);
      controller.OnTaskStarted(fixture);
      controller.OnTaskStarted(test);
      controller.OnTaskFinished(test);
      controller.OnTaskFinished(fixture);
      controller.OnTaskStarted(other);
      controller.OnTaskFinished(other);
      controller.OnTaskFinished(assembly);
      controller.OnSessionFinished();
      Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, null);

      Assert.Equal(new[] {"StartCollectingData", "StopCollectingData", "StartCollectingData", "StopCollectingData", "SaveData"}, File.ReadAllLines(log));
      File.Delete(log);
    }
  }
}
