// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichTextBlock): formatted text of a tooltip.
// Plain: the tooltips that would show it are not rebuilt.
namespace JetBrains.UI.RichText
{
  public class RichTextBlock
  {
  }
}
