// Stand-in for the IDE platform (namespace JetBrains.UI.Components): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.UI.Components
{
  internal static class NamespaceMarker
  {
  }
}
