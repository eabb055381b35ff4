using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Shared.Tasks
{
  public static class TaskContinuationEx
  {
    /// <summary>
    /// Runs the continuation with the task's result; a fault or cancellation of the task, or what the continuation
    /// throws, ends the returned task the same way. The continuation doesn't run once the lifetime has ended.
    /// </summary>
    public static Task ContinueWithExceptionPropagation<T>(this Task<T> task, Action<T> continuation, Lifetime lifetime, TaskScheduler scheduler) =>
      task.ContinueWith(t => continuation(t.GetAwaiter().GetResult()), lifetime, TaskContinuationOptions.None, scheduler);
  }
}
