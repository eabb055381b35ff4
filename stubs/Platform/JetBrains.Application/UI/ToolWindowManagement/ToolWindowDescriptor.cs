// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowDescriptor):
// describes a class of tool windows; a descriptor made for the IDE's host takes its id and text from its
// ToolWindowDescriptor attribute.
using System;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowDescriptor
  {
    public ToolWindowDescriptor(string id, string text)
    {
      Id = id;
      Text = text;
    }

    protected ToolWindowDescriptor(IApplicationHost host)
    {
      var attribute = (ToolWindowDescriptorAttribute) Attribute.GetCustomAttribute(GetType(), typeof(ToolWindowDescriptorAttribute));
      Id = attribute?.ProductNeutralId;
      Text = attribute?.Text;
    }

    public string Id { get; }
    public string Text { get; }

    public override string ToString() => Text;
  }
}
