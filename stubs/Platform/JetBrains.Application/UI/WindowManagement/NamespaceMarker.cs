// Stand-in for the IDE platform's UI namespaces (JetBrains.Application.UI.WindowManagement): files import it but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.Application.UI.WindowManagement
{
  internal static class NamespaceMarker
  {
  }
}
