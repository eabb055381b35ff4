// Stand-in for the IDE platform's fonts (JetBrains.Application.UI.Components.Fonts.IFontsManager): the fonts of dialogs
// and of the editor.
using System.Drawing;
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.Components.Fonts
{
  public interface IFontsManager
  {
    IProperty<Font> DialogFont { get; }
    IProperty<Font> DefaultCodeFont { get; }
  }
}
