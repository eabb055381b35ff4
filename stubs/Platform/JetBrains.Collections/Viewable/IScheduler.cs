// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable.IScheduler): where the
// handlers of protocol messages run; the synchronous one runs them at once on the calling thread.
using System;

namespace JetBrains.Collections.Viewable
{
  public interface IScheduler
  {
    void Queue(Action action);
    bool IsActive { get; }
    bool OutOfOrderExecution { get; }
  }

  public sealed class SynchronousScheduler : IScheduler
  {
    public static readonly SynchronousScheduler Instance = new SynchronousScheduler();

    public void Queue(Action action) => action();
    public bool IsActive => true;
    public bool OutOfOrderExecution => false;
  }
}
