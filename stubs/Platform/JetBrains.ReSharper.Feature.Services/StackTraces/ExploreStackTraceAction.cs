// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.ExploreStackTraceAction): the action that opens the clipboard's
// stack trace. Plain: its id only.
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.ReSharper.Feature.Services.StackTraces
{
  [Action("ExploreStackTrace", "Explore Stack Trace")]
  public class ExploreStackTraceAction
  {
  }
}
