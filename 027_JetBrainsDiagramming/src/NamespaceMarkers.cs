// Namespaces of the diagram engine that part 035 imports but takes no type from.
namespace JetBrains.Diagramming.WPF
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Diagramming.Impl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Diagramming.DiagramsAPI
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Diagramming.DiagramsAPI.Layouts
{
  internal static class NamespaceMarker
  {
  }
}
