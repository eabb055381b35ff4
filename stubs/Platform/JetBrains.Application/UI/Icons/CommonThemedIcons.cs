// Stand-in for the IDE platform's common icons (JetBrains.Application.UI.Icons.CommonThemedIcons): ids of the
// shared icons, each naming itself.
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.Icons.CommonThemedIcons
{
  public static class CommonThemedIcons
  {
    public static class Filter
    {
      public static readonly IconId Id = new NamedIconId("CommonThemedIcons.Filter");
    }

    /// <summary>Named by its type (a WPF view asks the icon manager for it by type).</summary>
    public sealed class Error
    {
    }

    /// <summary>Named by its type (a WPF view asks the icon manager for it by type).</summary>
    public sealed class Warning
    {
    }
  }
}
