using JetBrains.UI.Icons.CompiledIcons;
using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.Features.Diagramming.Resources
{
  /// <summary>
  /// Contains manifest for all themed icons of FeaturesDiagramming
  /// </summary>
  public sealed class FeaturesDiagrammingThemedIcons
  {
    ///<summary>
    /// Represents 'Aggregation' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 1, "Aggregation")]
    public sealed class Aggregation : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "Aggregation" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 1, "Aggregation");
    }
    ///<summary>
    /// Represents 'GroupingFolder' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 0, "GroupingFolder")]
    public sealed class GroupingFolder : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "GroupingFolder" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 0, "GroupingFolder");
    }
    ///<summary>
    /// Represents 'GroupingNamespace' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 3, "GroupingNamespace")]
    public sealed class GroupingNamespace : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "GroupingNamespace" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 3, "GroupingNamespace");
    }
    ///<summary>
    /// Represents 'GroupingNone' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 4, "GroupingNone")]
    public sealed class GroupingNone : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "GroupingNone" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 4, "GroupingNone");
    }
    ///<summary>
    /// Represents 'Return' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 2, "Return")]
    public sealed class Return : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "Return" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 2, "Return");
    }
    ///<summary>
    /// Represents 'TypeLayout' icon
    ///</summary>
    [CompiledIconClass("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 5, "TypeLayout")]
    public sealed class TypeLayout : CompiledIconClass
    {
      /// <summary>
      /// Gets an instance of <see cref="IconId"/> class that represents "TypeLayout" icon
      /// </summary>
      public static IconId Id = new CompiledIconId("JetBrains.ReSharper.Features.Diagramming;component/resources/FeaturesDiagrammingIcons/ThemedIcons.FeaturesDiagramming.Generated.Xaml", 5, "TypeLayout");
    }

  }
}
