// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.GroupingEventHost): makes grouping events
// whose outgoing firings run on the UI thread (and run the action given).
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public class GroupingEventHost
  {
    public MainThreadGroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval, Action action)
    {
      var groupingEvent = new MainThreadGroupingEvent(lifetime, name);
      if (action != null) groupingEvent.Outgoing.Advise(lifetime, _ => action());
      return groupingEvent;
    }
  }
}
