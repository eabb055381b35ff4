// Stand-in for the IDE platform's tool windows
// (JetBrains.Application.UI.ToolWindowManagement.ToolWindowInitialDocking): where a tool window is docked at first.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public enum ToolWindowInitialDocking
  {
    Left,
    Right,
    Bottom,
    Document
  }
}
