// Stand-in for the IDE platform's task execution (JetBrains.Application.Progress.SimpleTaskExecutor): runs a task at
// once on the calling thread.
using System;

namespace JetBrains.Application.Progress
{
  public class SimpleTaskExecutor : ITaskExecutor
  {
    public static readonly SimpleTaskExecutor Instance = new SimpleTaskExecutor();

    public bool ExecuteTask(string name, Action<IProgressIndicator> task)
    {
      var indicator = new ProgressIndicator();
      task(indicator);
      return !indicator.IsCanceled.Value;
    }
  }
}
