using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.LiveTemplates.Resources
{
  /// <summary>
  /// The icons of the templates explorer's actions, named by their ids (the images themselves are not in the part).
  /// </summary>
  public static class LiveTemplatesThemedIcons
  {
    public sealed class NewFolderLiveTemplate
    {
      public static readonly IconId Id = new NamedIconId("LiveTemplatesThemedIcons.NewFolderLiveTemplate");
    }

    public sealed class AddLiveTemplate
    {
      public static readonly IconId Id = new NamedIconId("LiveTemplatesThemedIcons.AddLiveTemplate");
    }

    public sealed class EditTemplate
    {
      public static readonly IconId Id = new NamedIconId("LiveTemplatesThemedIcons.EditTemplate");
    }
  }
}
