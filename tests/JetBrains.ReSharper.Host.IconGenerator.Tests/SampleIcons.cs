using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons.CompiledIcons;

// A pack of rendered icons: the type's name ends in the MD5 of the pack id; the pack folder is "Pack".
[assembly: CompiledIconsPack(IconPackResourceIdentification = "IconGenerator.Tests.Pack.Generated.xaml")]

public static class RenderedIcons_ByPackResourceNameHash_357865B7DCB221DD01C404657F49F00A
{
  public static byte[] Run__Gray__x__1x = { 1 }, Run__Gray__x__2x = { 2 }, Run__GrayDark__x__1x = { 3 }, Run__SymbolsVs11Color__x__1x = { 4 };
}

namespace JetBrains.ReSharper.Host.IconGenerator.Tests
{
  // Compiled icon classes, rendered at 1x and 2x into the pack "Sample".
  public sealed class SampleThemedIcons
  {
    public sealed class Stop : CompiledIconCsClass
    {
      public override ThemedIconThemeImage[] GetThemeImages()
      {
        return new[] { new ThemedIconThemeImage("Gray", () => new TiImage(16, 16)), new ThemedIconThemeImage("GrayDark", () => new TiImage(16, 16)) };
      }
    }
  }
}
