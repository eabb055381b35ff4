// Stand-in for the IDE platform's rich text (JetBrains.UI.RichText.RichTextBlock): formatted text of a tooltip or a
// cell, made of lines of rich text, measured and drawn one line under the other.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace JetBrains.UI.RichText
{
  public class RichTextBlock
  {
    public RichTextBlock() { }
    public RichTextBlock(RichText text) { Lines.Add(text); }

    public List<RichText> Lines { get; } = new List<RichText>();

    /// <summary>How the block is laid out in its bounds.</summary>
    public RichTextBlockParameters Parameters { get; set; } = new RichTextBlockParameters(0, ContentAlignment.TopLeft);

    public void Add(RichText line) => Lines.Add(line);
    public string Text => string.Join(Environment.NewLine, Lines.Select(x => x.Text));

    public Size GetSize(Graphics graphics, RenderParams renderParams)
    {
      var sizes = Lines.Select(x => x.GetSize(graphics, renderParams)).ToList();
      return new Size(sizes.Select(x => x.Width).DefaultIfEmpty(0).Max(), sizes.Sum(x => x.Height));
    }

    public void Draw(Graphics graphics, Rectangle bounds, RenderParams renderParams)
    {
      var top = bounds.Top;
      foreach (var line in Lines)
      {
        var height = line.GetSize(graphics, renderParams).Height;
        line.Draw(graphics, new Rectangle(bounds.Left, top, bounds.Width, height), renderParams);
        top += height;
      }
    }
  }
}
