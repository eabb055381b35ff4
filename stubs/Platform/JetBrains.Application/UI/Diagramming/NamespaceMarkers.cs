// Stand-in for namespaces of the IDE platform that the diagram parts (027, 035) import but call none of the members
// of, so they hold no stand-in type.
namespace JetBrains.Application.UI.Diagramming.Layout
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.ObjectModel
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.Application
{
  internal static class NamespaceMarker
  {
  }
}
