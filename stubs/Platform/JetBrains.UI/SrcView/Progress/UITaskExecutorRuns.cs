// Stand-in for the IDE platform's UI task execution (JetBrains.UI.SrcView.Progress.UITaskExecutorRuns): runs a task
// with its progress shown over the owner window. Plain: the task runs at once on the calling thread; nothing is shown.
using System;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Progress
{
  public class UITaskExecutorRuns : ITaskExecutor
  {
    public UITaskExecutorRuns(TaskThreadAffinity affinity, IThreading threading, IUIApplicationSimple application,
      IWindowsHookManager windowsHookManager, WorkerThreadShop workerThreadShop, IWin32Window owner, Action<Lifetime, object> attachUi)
    {
    }

    public bool ExecuteTask(string name, Action<IProgressIndicator> task) => SimpleTaskExecutor.Instance.ExecuteTask(name, task);
  }
}
