// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowType): the kind
// of a tool window.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public enum ToolWindowType
  {
    SingleInstance,
    MultiInstance,
    Document
  }
}
