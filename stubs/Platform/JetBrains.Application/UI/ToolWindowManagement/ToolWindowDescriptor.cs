// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowDescriptor):
// describes a class of tool windows.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowDescriptor
  {
    public ToolWindowDescriptor(string id, string text)
    {
      Id = id;
      Text = text;
    }

    public string Id { get; }
    public string Text { get; }

    public override string ToString() => Text;
  }
}
