// Stand-in for the IDE platform's tool windows
// (JetBrains.Application.UI.ToolWindowManagement.ToolWindowVisibilityPersistenceScope): how long it is remembered
// whether a tool window is shown.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public enum ToolWindowVisibilityPersistenceScope
  {
    Global,
    WithinSolution
  }
}
