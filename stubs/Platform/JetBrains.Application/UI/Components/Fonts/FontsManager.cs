// Stand-in for the IDE platform's fonts (JetBrains.Application.UI.Components.Fonts.FontsManager): the fonts of dialogs,
// the editor and the lookup, and the auto scaling of forms. Plain: the system's fonts; forms keep their scaling.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components.Fonts
{
  public class FontsManager : IFontsManager
  {
    public IProperty<Font> LookupFont { get; } = new Property<Font>(Lifetime.Eternal, "FontsManager.LookupFont", SystemFonts.DefaultFont);
    public IProperty<Font> DefaultCodeFont { get; } = new Property<Font>(Lifetime.Eternal, "FontsManager.DefaultCodeFont", new Font(FontFamily.GenericMonospace, 9));
    public IProperty<Font> DialogFont { get; } = new Property<Font>(Lifetime.Eternal, "FontsManager.DialogFont", SystemFonts.MessageBoxFont);

    public void AllowFormAutoScaling(Form form)
    {
    }
  }
}
