// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowFrame): the
// frame of an open tool window.
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowFrame
  {
    public SimpleSignal Closed { get; } = new SimpleSignal("ToolWindowFrame.Closed");
  }
}
