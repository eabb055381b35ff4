// Stand-in for the IDE platform's UI task execution (JetBrains.Application.UI.Progress.UITaskExecutor): executors of
// tasks started from the UI. Plain: they run the task at once.
using JetBrains.Application.Progress;

namespace JetBrains.Application.UI.Progress
{
  public class UITaskExecutor
  {
    public ITaskExecutor SingleThreaded => SimpleTaskExecutor.Instance;
  }
}
