// Stand-in for the IDE platform's progress (JetBrains.Application.Progress.ProcessCancelledException): a process was
// cancelled.
using System;

namespace JetBrains.Application.Progress
{
  public class ProcessCancelledException : OperationCanceledException
  {
    public ProcessCancelledException()
    {
    }
  }
}
