// Stand-in for the IDE platform's grouping events (JetBrains.Application.Threading.GroupingEventHosts, Rgc, BeLt): the
// events that group bursts of firings, made per thread kind or lifetime kind. Plain: every kind makes a free-threaded
// grouping event.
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

  /// <summary>The kinds of lifetime the grouping events of the shell are kept for.</summary>
  public enum BeLt
  {
    Global,
  }

  public class GroupingEventHosts
  {
    private readonly ITaskHost myTasks;

    public GroupingEventHosts(ITaskHost tasks)
    {
      myTasks = tasks;
    }

    public GroupingEventHost this[Rgc kind] => new GroupingEventHost(myTasks);

    public GroupingEventHost this[BeLt kind] => new GroupingEventHost(myTasks);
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
