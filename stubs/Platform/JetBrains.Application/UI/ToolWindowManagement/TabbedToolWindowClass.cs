// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.TabbedToolWindowClass): a
// class of tool windows whose instances are tabs of a frame.
namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class TabbedToolWindowClass : ToolWindowClass
  {
    public TabbedToolWindowClass(ToolWindowDescriptor descriptor) : base(descriptor)
    {
    }

    /// <summary>The frame of the instance; it closes when the instance does.</summary>
    public ToolWindowFrame GetFrame(ToolWindowInstance instance)
    {
      var frame = new ToolWindowFrame();
      instance.Lifetime.OnTermination(frame.Closed.Fire);
      return frame;
    }
  }
}
