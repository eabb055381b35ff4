// Stand-in for the IDE platform's WPF icon image (JetBrains.UI.Icons.ThemedIconViewImage): an image element that
// shows a themed icon by its id.
using System.Windows.Controls;

namespace JetBrains.UI.Icons
{
  public class ThemedIconViewImage : Image
  {
    public ThemedIconViewImage(IconId iconId)
    {
      IconId = iconId;
      Width = Height = 16;
    }

    public IconId IconId { get; }
  }
}
