// Stand-in for the IDE's task runner framework (JetBrains.ReSharper.TaskRunnerFramework), the host of the test
// runner process: the channel back to the IDE, the tasks it runs (nested: assembly, fixture, test) and the
// callbacks with which it drives a client controller. Plain.
namespace JetBrains.ReSharper.TaskRunnerFramework
{
  /// <summary>The runner's channel back to the IDE.</summary>
  public interface IRemoteTaskServer
  {
  }

  public class RemoteTask
  {
    public RemoteTask(string taskId, bool isMeaningfulTask)
    {
      TaskId = taskId;
      IsMeaningfulTask = isMeaningfulTask;
    }

    public string TaskId { get; }

    /// <summary>True for a task that stands for a test or fixture of the user's, false for a runner-only task.</summary>
    public bool IsMeaningfulTask { get; }

    public override string ToString() => TaskId;
  }

  /// <summary>The runner creates a controller from its type, with the server as argument, and calls it as tasks run.
  /// Tasks start and finish nested: a task finishes before its parent does.</summary>
  public interface ITaskRunnerClientController
  {
    void OnSessionStarted();
    void OnTaskStarted(RemoteTask task);
    void OnTaskFinished(RemoteTask task);
    void OnSessionFinished();
  }
}
