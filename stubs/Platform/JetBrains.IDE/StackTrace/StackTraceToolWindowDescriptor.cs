// Stand-in for the IDE's stack trace explorer (JetBrains.IDE.StackTrace.StackTraceToolWindowDescriptor): the "Stack
// Trace" tool window class.
using JetBrains.Application.UI.ToolWindowManagement;

namespace JetBrains.IDE.StackTrace
{
  public class StackTraceToolWindowDescriptor : ToolWindowDescriptor
  {
    public StackTraceToolWindowDescriptor() : base("StackTraceExplorer", "Stack Trace Explorer")
    {
    }
  }
}
