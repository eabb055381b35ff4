// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.LookupWindowRenderOptions): how
// the lookup window draws its rows. Plain: a data object.
using System.Drawing;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public class LookupWindowRenderOptions
  {
    public Font Font { get; set; } = SystemFonts.DefaultFont;
  }
}
