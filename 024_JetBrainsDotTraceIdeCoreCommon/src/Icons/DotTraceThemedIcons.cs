using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace JetBrains.DotTrace.Ide.Core.Common.Icons
{
  /// <summary>
  /// The icons of the profiler's unit-testing commands, one nested class an icon. They carry no images here: a theme
  /// without an image shows none.
  /// </summary>
  public sealed class DotTraceThemedIcons
  {
    [CompiledIconCs]
    public sealed class UtrProfile : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(UtrProfile));

      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    [CompiledIconCs]
    public sealed class UtrProfileAll : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(UtrProfileAll));

      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }
  }
}
