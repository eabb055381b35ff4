// Stand-in for the IDE platform's text controls (a position in an editor, JetBrains.TextControl coordinates): a
// document offset and where it is on the screen. Plain: a data object.
using System.Drawing;

namespace JetBrains.TextControl
{
  public class TextControlPosition
  {
    public TextControlPosition(int docOffset, Rectangle screenRectangle)
    {
      DocOffset = docOffset;
      ScreenRectangle = screenRectangle;
    }

    public int DocOffset { get; }
    public Rectangle ScreenRectangle { get; }

    public int ToDocOffset() => DocOffset;

    public Rectangle ToScreen() => ScreenRectangle;
  }
}
