using System;
using JetBrains.Common.UnitTesting.ClientController.Tasks;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.Common.UnitTesting.ClientController
{
  /// <summary>
  /// Runs in the test runner process: turns the runner's callbacks into the run, task and meaningful task group
  /// hooks of a controller. A meaningful task group lasts while at least one meaningful task runs.
  /// </summary>
  [Serializable]
  public abstract class TaskRunnerClientControllerBase : ITaskRunnerClientController
  {
    private TaskHierarchy myHierarchy = TaskHierarchy.Empty;
    private int myRunningMeaningfulTasks;

    protected TaskRunnerClientControllerBase(IRemoteTaskServer remoteTaskServer)
    {
    }

    public abstract void HandleRunStarted();
    public abstract void HandleRunFinished();
    public abstract void HandleTaskStarted(ITaskHierarchy taskHierarchy);
    public abstract void HandleTaskFinished(ITaskHierarchy taskHierarchy);
    public abstract void HandleMeaningfulTaskGroupStarted();
    public abstract void HandleMeaningfulTaskGroupFinished();

    public void OnSessionStarted()
    {
      HandleRunStarted();
    }

    public void OnTaskStarted(RemoteTask task)
    {
      myHierarchy = myHierarchy.Push(task);
      if (task.IsMeaningfulTask && myRunningMeaningfulTasks++ == 0)
      {
        HandleMeaningfulTaskGroupStarted();
      }

      HandleTaskStarted(myHierarchy);
    }

    /// <summary>
    /// Tasks finish innermost first, so the finished task is the current one of the hierarchy.
    /// </summary>
    public void OnTaskFinished(RemoteTask task)
    {
      HandleTaskFinished(myHierarchy);
      myHierarchy = myHierarchy.Parent;
      if (task.IsMeaningfulTask && --myRunningMeaningfulTasks == 0)
      {
        HandleMeaningfulTaskGroupFinished();
      }
    }

    public void OnSessionFinished()
    {
      HandleRunFinished();
    }
  }
}
