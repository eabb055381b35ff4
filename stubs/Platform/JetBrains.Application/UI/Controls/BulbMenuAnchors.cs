// Stand-in for the IDE platform's bulb menu (JetBrains.Application.UI.Controls.BulbMenu.Anchors): where an item sits
// in the menu.
namespace JetBrains.Application.UI.Controls.BulbMenu.Anchors
{
  public interface IAnchor
  {
    IAnchor Parent { get; }
  }

  /// <summary>An anchor that groups items without a menu entry of its own.</summary>
  public class InvisibleAnchor : IAnchor
  {
    public InvisibleAnchor(IAnchor parent)
    {
      Parent = parent;
    }

    public IAnchor Parent { get; }
  }

  public class SubmenuAnchor : IAnchor
  {
    public SubmenuAnchor(IAnchor parent, string text)
    {
      Parent = parent;
      Text = text;
    }

    public IAnchor Parent { get; }
    public string Text { get; }
  }
}
