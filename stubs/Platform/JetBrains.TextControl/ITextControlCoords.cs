// Stand-in for the IDE platform's text controls (JetBrains.TextControl.ITextControlCoords): converts between document
// offsets and screen points of an editor.
using System.Drawing;

namespace JetBrains.TextControl
{
  public interface ITextControlCoords
  {
    TextControlPosition FromScreen(Point point);

    TextControlPosition FromDocOffset(int offset);
  }
}
