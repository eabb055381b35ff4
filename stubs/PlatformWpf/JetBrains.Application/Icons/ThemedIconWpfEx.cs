// Stand-in for the IDE platform's themed icons in WPF (JetBrains.Application.Icons): an icon by its type, as a WPF
// image. Plain: the icon's bitmap made into a WPF image.
using JetBrains.UI.Icons;

namespace JetBrains.Application.Icons
{
  public static class ThemedIconWpfEx
  {
    public static ThemedIconImage GetIcon<TIcon>(this IThemedIconManager manager) => new ThemedIconImage(new NamedIconId(typeof(TIcon).FullName));
  }
}
