// Stand-in for the IDE's icon packs that the diagram parts name (features, inspections, symbols, special, navigation):
// each icon is a compiled icon class with the id of its picture in the host's pack.
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;

namespace JetBrains.ReSharper.Feature.Services.Resources
{
  public sealed class FeaturesEnvironmentThemedIcons
  {
    private const string Pack = "JetBrains.ReSharper.Feature.Services;component/FeaturesEnvironmentThemedIcons.xaml";
    public sealed class MoveLiveTemplate : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(MoveLiveTemplate)); }
    public sealed class TypeLayoutAlt : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 1, nameof(TypeLayoutAlt)); }
  }

  public sealed class ServicesNavigationThemedIcons
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.Resources
{
  public sealed class FeaturesInspectionsThemedIcons
  {
    private const string Pack = "JetBrains.ReSharper.Features.Inspections;component/FeaturesInspectionsThemedIcons.xaml";
    public sealed class Invocation : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(Invocation)); }
  }
}

namespace JetBrains.ReSharper.Psi.Resources
{
  public sealed class PsiSymbolsThemedIcons
  {
    private const string Pack = "JetBrains.ReSharper.Psi;component/PsiSymbolsThemedIcons.xaml";
    public sealed class Constructor : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(Constructor)); }
    public sealed class Namespace : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 1, nameof(Namespace)); }
  }
}

namespace JetBrains.Application.UI.Icons.Special.ThemedIcons
{
  public sealed class SpecialThemedIcons
  {
    private const string Pack = "JetBrains.Platform.Icons;component/SpecialThemedIcons.xaml";
    public sealed class Placeholder : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(Placeholder)); }
  }
}

namespace JetBrains.ReSharper.Resources.Resources.Icons
{
  public sealed class PsiFeaturesUnsortedThemedIcons
  {
    private const string Pack = "JetBrains.ReSharper.Resources;component/PsiFeaturesUnsortedThemedIcons.xaml";
    public sealed class AnalyzeReferences : CompiledIconClass { public static IconId Id = new CompiledIconId(Pack, 0, nameof(AnalyzeReferences)); }
  }
}
