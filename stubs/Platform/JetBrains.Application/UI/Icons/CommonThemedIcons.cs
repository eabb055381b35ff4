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

    public static class Hourglass
    {
      public static readonly IconId Id = new NamedIconId("CommonThemedIcons.Hourglass");
    }

    public static class Delete
    {
      public static readonly IconId Id = new NamedIconId("CommonThemedIcons.Delete");
    }
  }
}
