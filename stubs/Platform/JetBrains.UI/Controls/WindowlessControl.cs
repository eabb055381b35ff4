// Stand-in for the IDE platform's windowless controls (JetBrains.UI.Controls.WindowlessControl): a windowless control
// that shows rich text.
using System.Drawing;
using JetBrains.Application.UI.Controls;

namespace JetBrains.UI.Controls
{
  public static class WindowlessControl
  {
    public static IWindowlessControl Create(RichText.RichText text) => Create(text, new RenderParams());

    public static IWindowlessControl Create(RichText.RichText text, RenderParams renderParams) => new RichTextControl(text, renderParams);

    /// <summary>A control showing the item's text, for a lifetime, in the theme's colours.</summary>
    public static IWindowlessControl Create(JetBrains.Lifetimes.Lifetime lifetime, JetBrains.Application.UI.Controls.Utils.IPresentableItem item,
      JetBrains.Application.UI.Components.Theming.ITheming theming) => Create(item.RichText);

    private sealed class RichTextControl : IWindowlessControl
    {
      private readonly RichText.RichText myText;
      private readonly RenderParams myParams;

      public RichTextControl(RichText.RichText text, RenderParams renderParams)
      {
        myText = text;
        myParams = renderParams;
      }

      public Size GetDesiredSize(Graphics graphics) => myText.GetSize(graphics, myParams);
      public void Paint(Graphics graphics, Rectangle bounds) => myText.Draw(graphics, bounds, myParams);
      public override string ToString() => myText.Text;
    }
  }
}
