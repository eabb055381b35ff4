using System;
using System.Threading;
using System.Threading.Tasks;

namespace JetBrains.Common.Util.Tasks
{
  /// <summary>
  /// Given to a scheduled task: the token is cancelled when the task's group ends.
  /// </summary>
  public interface IExecutionController
  {
    CancellationToken Token { get; }
  }

  /// <summary>
  /// Runs tasks while its lifetime lives; a task scheduled or still waiting when the lifetime ends is
  /// cancelled.
  /// </summary>
  public interface ICanScheduleTask
  {
    AsyncLifetime Lifetime { get; }

    Task Schedule(Action<IExecutionController> action);

    Task<T> Schedule<T>(Func<IExecutionController, T> function);
  }

  public interface IPriorityTaskGroup : ICanScheduleTask
  {
  }

  /// <summary>
  /// Runs the tasks of all its groups on its own workers, in the order they were scheduled.
  /// </summary>
  public interface IPriorityTaskScheduler
  {
    IPriorityTaskGroup CreateGroup(AsyncLifetime lifetime);
  }
}
