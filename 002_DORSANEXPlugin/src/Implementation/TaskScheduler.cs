/*
 * A priority task scheduler bound to an async lifetime, with its concurrency level fixed at one.
 */
using JetBrains.Common.Util.Tasks;
using JetBrains.Common.Util.Tasks.Impl;

namespace DORSANEX.Plugin.Implementation
{
  public class TaskScheduler : PriorityTaskScheduler
  {
    private const int ConcurrencyLevel = 1;

    public TaskScheduler(AsyncLifetime asyncLifetime) :
      base(asyncLifetime, ConcurrencyLevel, false)
    {
    }
  }
}
