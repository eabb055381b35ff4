// Stand-in for the IDE platform's UI task executor (JetBrains.Application.UI.Progress): runs a task with a progress
// indicator, titled. Plain: the task runs at once on the calling thread.
using System;
using JetBrains.Application.Progress;

namespace JetBrains.Application.UI.Progress
{
  public class UITaskExecutorSwitchingImplementation
  {
    public void Execute(string title, Action<IProgressIndicator> task) => task(new NullProgressIndicator());
  }
}
