// Stand-in for the IDE platform's grouping events (JetBrains.Application.Threading.GroupingEventHosts, Rgc): the
// events that group bursts of firings, made per thread kind. Plain: every kind makes a free-threaded grouping event.
using System;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  /// <summary>The kind of thread that grouped events are delivered on.</summary>
  public sealed class Rgc
  {
    public static readonly Rgc Invariant = new Rgc();
    public static readonly Rgc Guarded = new Rgc();
  }

  public class GroupingEventHosts
  {
    private readonly ITaskHost myTasks;

    public GroupingEventHosts(ITaskHost tasks)
    {
      myTasks = tasks;
    }

    public GroupingEventHost this[Rgc kind] => new GroupingEventHost(myTasks);
  }

  public class GroupingEventHost
  {
    private readonly ITaskHost myTasks;

    public GroupingEventHost(ITaskHost tasks)
    {
      myTasks = tasks;
    }

    public FreeThreadedGroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval) =>
      new FreeThreadedGroupingEvent(lifetime, myTasks, GroupingEventProlongation.None, interval);
  }
}
