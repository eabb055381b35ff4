// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichTextBlock): formatted text of a tooltip.
// Plain: it holds its lines.
using System.Collections.Generic;

namespace JetBrains.UI.RichText
{
  public class RichTextBlock
  {
    public List<string> Lines { get; } = new List<string>();

    public override string ToString() => string.Join("\n", Lines);
  }
}
