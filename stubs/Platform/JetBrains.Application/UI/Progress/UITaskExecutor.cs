// Stand-in for the IDE platform's UI task execution (JetBrains.Application.UI.Progress.UITaskExecutor, TaskExecutor,
// TaskCancelable): the executors of tasks started from the UI, one that keeps the UI thread and one that frees it.
// Plain: a task runs at once on the calling thread with a progress indicator; it fails when it throws a cancellation
// or is cancelled.
using System;
using JetBrains.Application.Progress;

namespace JetBrains.Application.UI.Progress
{
  public enum TaskCancelable
  {
    No,
    Yes
  }

  public class TaskExecutor : ITaskExecutor
  {
    public bool ExecuteTask(string title, TaskCancelable cancelable, Action<IProgressIndicator> task)
    {
      var progress = new NullProgressIndicator {TaskName = title};
      try
      {
        task(progress);
        return !progress.IsCanceled;
      }
      catch (OperationCanceledException)
      {
        return false;
      }
    }

    public bool ExecuteTask(string name, Action<IProgressIndicator> task) => ExecuteTask(name, TaskCancelable.Yes, task);
  }

  public class UITaskExecutor
  {
    public TaskExecutor SingleThreaded { get; } = new TaskExecutor();
    public TaskExecutor FreeThreaded { get; } = new TaskExecutor();
  }
}
