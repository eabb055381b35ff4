// Stand-in for the IDE platform's common icon pack (JetBrains.Application.UI.Icons.CommonThemedIcons): the icons the
// parts name, each with the id of its picture in the host's pack.
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;

namespace JetBrains.Application.UI.Icons.CommonThemedIcons
{
  public sealed class CommonThemedIcons
  {
    private const string Pack = "JetBrains.Platform.Icons;component/CommonThemedIcons.xaml";

    public sealed class Undo : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(Undo)); }
    public sealed class Redo : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 1, nameof(Redo)); }
    public sealed class Export : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 2, nameof(Export)); }
    public sealed class Filter : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 3, nameof(Filter)); }
    public sealed class Refresh : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 4, nameof(Refresh)); }
    public sealed class CompositeElement : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 5, nameof(CompositeElement)); }
  }
}
