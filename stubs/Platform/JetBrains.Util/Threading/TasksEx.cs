// Stand-in for the maker's utility library (JetBrains.Util.Threading): waiting for a set of tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JetBrains.Util.Threading
{
  public static class TasksEx
  {
    /// <summary>The results of all the tasks, in order, once all have ended; when any failed, each failure is
    /// logged and the returned task fails with them.</summary>
    public static async Task<T[]> ContinueWhenCatchAll<T>(this IEnumerable<Task<T>> tasks, ILogger logger)
    {
      var all = tasks.ToArray();
      try
      {
        return await Task.WhenAll(all);
      }
      catch (Exception)
      {
        foreach (var failed in all.Where(task => task.IsFaulted))
          logger.Error(failed.Exception);
        throw;
      }
    }
  
    /// <summary>True when the task was cancelled, or failed only because an operation was cancelled.</summary>
    public static bool IsProcessCancelled(this Task task) =>
      task.IsCanceled || task.IsFaulted && task.Exception?.Flatten().InnerExceptions.All(e => e is OperationCanceledException) == true;
}
}
