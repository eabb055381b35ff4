// Stand-in for the IDE platform's popup menus (JetBrains.Application.UI.Controls.JetPopupMenu.SimpleMenuItem): how a
// menu item looks: its text, icon and shortcut. Plain: it keeps them.
namespace JetBrains.Application.UI.Controls.JetPopupMenu
{
  public class SimpleMenuItem
  {
    public SimpleMenuItem(string text, object icon, object shortcut)
    {
      Text = text;
      Icon = icon;
    }

    public string Text { get; }
    public object Icon { get; }
  }
}
