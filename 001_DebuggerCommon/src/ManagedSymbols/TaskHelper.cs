/*
 * Blocking task helpers: GetTaskResult waits for the task and returns its result, or default when
 * IsProcessCancelled reports it cancelled or when it faulted, in which case the exception goes to
 * the callback first; IsSuccessCompleted checks for RanToCompletion.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Util.Threading;

namespace Debugger.Common.ManagedSymbols
{
  public static class TaskHelper
  {
    [CanBeNull]
    public static T GetTaskResult<T>([NotNull] this Task<T> task, [NotNull] Action<Exception> notifyAboutError)
    {
      return task.ContinueWith(
        t =>
        {
          if (t.IsProcessCancelled())
            return default;

          if (!t.IsFaulted)
            return t.Result;

          notifyAboutError(t.Exception);
          return default;
        }).Result;
    }
    
    public static bool IsSuccessCompleted(this System.Threading.Tasks.Task task)
    {
      return task.Status == TaskStatus.RanToCompletion;
    }
  }
}
