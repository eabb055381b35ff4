// Stand-in for the IDE platform's common icons (JetBrains.Application.UI.Icons.CommonThemedIcons.CommonThemedIcons):
// one nested class an icon. They carry no images here: a theme without an image shows none.
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.Icons.CommonThemedIcons
{
  public sealed class CommonThemedIcons
  {
    public sealed class ErrorOn : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(ErrorOn));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Warning : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Warning));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class MessageInfo : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(MessageInfo));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class TransparentNothing : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(TransparentNothing));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Filter : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Filter));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Undo : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Undo));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Redo : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Redo));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Export : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Export));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Refresh : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Refresh));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class CompositeElement : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(CompositeElement));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    public sealed class Error : CompiledIconCsClass
    {
      public static IconId Id = new CompiledIconCsId(typeof(Error));
      public override ThemedIconThemeImage[] GetThemeImages() => new ThemedIconThemeImage[0];
    }

    /// <summary>
    /// Hourglass and Delete are only named ids in this stub, unlike the other icons here; in the
    /// platform they are compiled icon classes like the rest.
    /// </summary>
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
