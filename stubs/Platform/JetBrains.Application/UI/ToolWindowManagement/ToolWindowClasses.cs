// Stand-in for the IDE platform's tool windows (the tool window classes of
// JetBrains.Application.UI.ToolWindowManagement.ToolWindowManager, by descriptor): made on first use.
using System.Collections.Generic;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowClasses
  {
    private readonly Dictionary<ToolWindowDescriptor, ToolWindowClass> myClasses = new Dictionary<ToolWindowDescriptor, ToolWindowClass>();

    public ToolWindowClass this[ToolWindowDescriptor descriptor]
    {
      get
      {
        if (!myClasses.TryGetValue(descriptor, out var toolWindowClass))
          myClasses[descriptor] = toolWindowClass = new TabbedToolWindowClass(descriptor);
        return toolWindowClass;
      }
    }
  }
}
