// Stand-in for the maker's viewable-collections library (JetBrains.Collections.Viewable.IScheduler): where the
// handlers of protocol messages run.
using System;

namespace JetBrains.Collections.Viewable
{
  public interface IScheduler
  {
    void Queue(Action action);
    bool IsActive { get; }
    bool OutOfOrderExecution { get; }
  }
}
