/*
 * Declares icon identifiers for a diagramming UI. Each one is a sealed class nested in
 * DiagrammingThemedIcons that derives from CompiledIconClass. Every nested class has a
 * CompiledIconClassAttribute and a static Id field, and both are built from the same three values:
 * a WPF pack-style component path to one compiled XAML resource, an integer, and the class name as
 * a string. Callers refer to an icon either by its class type or by its Id. The integers run from
 * 0 through 12 with none repeated, and the classes are sorted by name, not by integer.
 */
namespace JetBrains.Diagramming.Resources
{
  using System.Windows;
  using System.Windows.Markup;
  using JetBrains.UI.ThemedIcons;
  using JetBrains.UI.Icons.CompiledIcons;

  /// <summary>
  /// The compiled icon library class.
  /// </summary>
  public sealed class DiagrammingThemedIcons
  {  
    /// <summary>
    /// Keep the attribute arguments and the Id arguments of a class identical. If only one is
    /// edited, looking the icon up by its type and by its Id can disagree. The name string
    /// "ArchScrollDown" matches the class name, as it does in every entry.
    /// </summary>
    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 11, "ArchScrollDown")]
    public sealed class ArchScrollDown : CompiledIconClass
    {
    	/// <summary>
    	/// Id is declared with the base IconId type but holds a CompiledIconId, so callers only see
    	/// the base abstraction. Because the field is static, one instance is created before its
    	/// first use and shared by every caller.
    	/// </summary>
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 11, "ArchScrollDown");
    }

    /// <summary>
    /// ArchScrollUp gets 7 while ArchScrollDown gets 11, so integers are not paired or ordered by
    /// meaning. A new entry should take a value that no other entry uses, as every shown entry
    /// does; the next free one is 13.
    /// </summary>
    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 7, "ArchScrollUp")]
    public sealed class ArchScrollUp : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 7, "ArchScrollUp");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 8, "CollapseGraph")]
    public sealed class CollapseGraph : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 8, "CollapseGraph");
    }

    /// <summary>
    /// ExpandGraph holds 0, the lowest integer, but it is the fourth class. This confirms that
    /// class order follows the name alphabetically and does not follow the integer.
    /// </summary>
    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 0, "ExpandGraph")]
    public sealed class ExpandGraph : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 0, "ExpandGraph");
    }

    /// <summary>
    /// GraphDiff holds 12, the highest integer here, so the thirteen entries fill 0 through 12
    /// without gaps.
    /// </summary>
    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 12, "GraphDiff")]
    public sealed class GraphDiff : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 12, "GraphDiff");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 5, "MetricDisplay")]
    public sealed class MetricDisplay : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 5, "MetricDisplay");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 6, "PossiblePaths")]
    public sealed class PossiblePaths : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 6, "PossiblePaths");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 1, "SaveGraph")]
    public sealed class SaveGraph : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 1, "SaveGraph");
    }

    /// <summary>
    /// The resource path literal is written out in full in each attribute and each Id. If the XAML
    /// file or its assembly moves, all 26 copies (13 classes, two each) must change together.
    /// </summary>
    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 9, "ScrollLeft")]
    public sealed class ScrollLeft : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 9, "ScrollLeft");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 10, "ScrollRight")]
    public sealed class ScrollRight : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 10, "ScrollRight");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 3, "TransitiveEdges")]
    public sealed class TransitiveEdges : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 3, "TransitiveEdges");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 4, "ZoomIn")]
    public sealed class ZoomIn : CompiledIconClass
    {
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 4, "ZoomIn");
    }

    [CompiledIconClassAttribute("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 2, "ZoomOut")]
    public sealed class ZoomOut : CompiledIconClass
    {
    	/// <summary>
    	/// ZoomOut is initialised the same way as ZoomIn above but with 2 instead of 4. Swapping
    	/// these integers without also swapping them in the attributes would break the pairing kept
    	/// in every class.
    	/// </summary>
    	public static JetBrains.UI.Icons.IconId Id = new CompiledIconId("JetBrains.Platform.Diagramming;component/Resources/Diagramming.ThemedIcons/ThemedIcons.Diagramming.Generated.Xaml", 2, "ZoomOut");
    }
  }
}
