// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichTextBlockParameters): the spacing and alignment
// of a rich text block. Plain: a data object.
using System.Drawing;

namespace JetBrains.UI.RichText
{
  public class RichTextBlockParameters
  {
    public RichTextBlockParameters(int spacing, ContentAlignment alignment)
    {
      Spacing = spacing;
      Alignment = alignment;
    }

    public int Spacing { get; }
    public ContentAlignment Alignment { get; }
  }
}
