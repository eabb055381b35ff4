// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowManager): the
// tool window classes, by descriptor. Plain: no window frame is shown; the classes keep their instances.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowManager
  {
    public ToolWindowClasses Classes { get; } = new ToolWindowClasses();
  }
}
