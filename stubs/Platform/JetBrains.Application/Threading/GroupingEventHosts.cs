// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.GroupingEventHosts): the hosts of grouping
// events, by the thread context (Rgc) their outgoing firings run in.
namespace JetBrains.Application.Threading
{
  public class GroupingEventHosts
  {
    public GroupingEventHost this[Rgc context] => new GroupingEventHost();
  }
}
