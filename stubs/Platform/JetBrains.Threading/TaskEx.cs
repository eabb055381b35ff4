// Stand-in for the maker's threading library (JetBrains.Threading task extensions): leaving a task to run on, with
// its failure logged rather than lost.
using System.Threading.Tasks;
using JetBrains.Util;

namespace JetBrains.Threading
{
  public static class TaskEx
  {
    public static void NoAwait(this Task task)
    {
      task.ContinueWith(t => Logger.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }
  }
}
