// Stand-in for the IDE platform's grouping events (JetBrains.Application.Threading.GroupingEventHosts, BeLt): the
// events that group bursts of firings, made per thread kind (JetBrains.Threading.Rgc) or lifetime kind. Plain: every
// kind makes a free-threaded grouping event, or, given an action, a grouping event that runs it as main-thread work.
using System;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  /// <summary>The kinds of lifetime the grouping events of the shell are kept for.</summary>
  public enum BeLt
  {
    Global,
  }

  public class GroupingEventHosts
  {
    private readonly IThreading myThreading;

    public GroupingEventHosts(IThreading threading)
    {
      myThreading = threading;
    }

    public GroupingEventHost this[Rgc kind] => new GroupingEventHost(myThreading);

    public GroupingEventHost this[BeLt kind] => new GroupingEventHost(myThreading);
  }

  public class GroupingEventHost
  {
    private readonly IThreading myThreading;

    public GroupingEventHost(IThreading threading)
    {
      myThreading = threading;
    }

    public FreeThreadedGroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval) =>
      new FreeThreadedGroupingEvent(lifetime, myThreading.Tasks, GroupingEventProlongation.None, interval);

    /// <summary>An event whose outgoing firing runs the action as main-thread work.</summary>
    public GroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval, Action action) =>
      myThreading.CreateGroupingEvent(lifetime, name, interval, action);
  }
}
