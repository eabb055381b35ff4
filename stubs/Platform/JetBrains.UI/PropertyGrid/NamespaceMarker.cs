// Stand-in for the IDE platform (namespace JetBrains.UI.PropertyGrid): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.UI.PropertyGrid
{
  internal static class NamespaceMarker
  {
  }
}
