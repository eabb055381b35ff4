// Stand-in for the IDE platform's UI namespaces (JetBrains.Application.UI.Components): files import it but call none
// of its members, so it holds no stand-in type.
namespace JetBrains.Application.UI.Components
{
  internal static class NamespaceMarker
  {
  }
}
