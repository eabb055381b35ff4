// Namespaces of the diagrams that their files import but take no type from.
namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph.Elements
{
  /// <summary>
  /// An empty internal static class: it cannot be instantiated and adds nothing public, but its
  /// presence makes this namespace exist in the assembly so using directives naming it resolve.
  /// </summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.InferenceEngine
{
  /// <summary>
  /// Same pattern for the inference engine namespace, and likewise for each marker below.
  /// </summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Diagramming.Elements.BaseEntities.Drawing
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Diagramming.Presentation
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Elements.Entities
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Diagramming.Types.UI.Tooltip
{
  internal static class NamespaceMarker
  {
  }
}
