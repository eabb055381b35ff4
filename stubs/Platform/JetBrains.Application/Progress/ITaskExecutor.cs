// Stand-in for the IDE platform's task execution (JetBrains.Application.Progress.ITaskExecutor): runs a named task with
// a progress indicator; false when the task was cancelled.
using System;

namespace JetBrains.Application.Progress
{
  public interface ITaskExecutor
  {
    bool ExecuteTask(string name, Action<IProgressIndicator> task);
  }
}
