// Stand-in for the IDE platform's fonts (JetBrains.Application.UI.Components.Fonts.FontsManager): the fonts of the
// editor and the lookup. Plain: the system's fonts.
using System.Drawing;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components.Fonts
{
  public class FontsManager
  {
    public IProperty<Font> LookupFont { get; } = new Property<Font>(Lifetime.Eternal, "FontsManager.LookupFont", SystemFonts.DefaultFont);
    public IProperty<Font> DefaultCodeFont { get; } = new Property<Font>(Lifetime.Eternal, "FontsManager.DefaultCodeFont", new Font(FontFamily.GenericMonospace, 9));
  }
}
