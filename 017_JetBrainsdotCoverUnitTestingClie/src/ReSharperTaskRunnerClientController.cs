using System;
using JetBrains.Common.UnitTesting.ClientController;
using JetBrains.Common.UnitTesting.ClientController.Tasks;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.Profiler.Api;

namespace JetBrains.dotCover.UnitTesting.ClientController.New
{
  [Serializable]
  public class ReSharperTaskRunnerClientController : TaskRunnerClientControllerBase
  {
    public ReSharperTaskRunnerClientController(IRemoteTaskServer remoteTaskServer) : base(remoteTaskServer) { }

    public override void HandleRunStarted()
    {
      MeasureProfiler.StartCollectingData(SpecialGroupNames.AuxiliaryGroupName);
    }

    public override void HandleTaskStarted(ITaskHierarchy taskHierarchy)
    {
      MeasureProfiler.StartCollectingData(taskHierarchy.CurrentTask.TaskId);
    }

    public override void HandleTaskFinished(ITaskHierarchy taskHierarchy)
    {
      // The parent hierarchy is searched so that, when a nested task ends, collection resumes
      // under the enclosing meaningful task.
      var task = taskHierarchy.GetParentHierarchy().TryGetCurrentMeaningfulTask();
      // With no meaningful ancestor, collection falls back to the auxiliary group rather than
      // staying under the finished task.
      MeasureProfiler.StartCollectingData(task != null ? task.TaskId : SpecialGroupNames.AuxiliaryGroupName);
    }

    /// <summary>
    /// Grouping follows task start and finish alone, so group boundaries need no handling.
    /// </summary>
    public override void HandleMeaningfulTaskGroupStarted() {}
    public override void HandleMeaningfulTaskGroupFinished() {}

    public override void HandleRunFinished()
    {
      MeasureProfiler.SaveData();
    }
  }
}
