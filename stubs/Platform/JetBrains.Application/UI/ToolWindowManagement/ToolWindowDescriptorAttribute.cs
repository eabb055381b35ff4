// Stand-in for the IDE platform's tool windows
// (JetBrains.Application.UI.ToolWindowManagement.ToolWindowDescriptorAttribute): declares a tool window: its id, icon,
// title, kind, docking and how long its visibility is remembered. A plain marker.
using System;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ToolWindowDescriptorAttribute : Attribute
  {
    public string ProductNeutralId { get; set; }
    public Type Icon { get; set; }
    public ToolWindowType Type { get; set; }
    public string Text { get; set; }
    public ToolWindowInitialDocking InitialDocking { get; set; }
    public bool MultiInstanceStayAfterClosingLastTab { get; set; }
    public ToolWindowVisibilityPersistenceScope VisibilityPersistenceScope { get; set; }
  }
}
