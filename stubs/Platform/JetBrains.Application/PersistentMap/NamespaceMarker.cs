// Stand-in for the IDE platform (namespace JetBrains.Application.PersistentMap): files import this namespace but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.Application.PersistentMap
{
  internal static class NamespaceMarker
  {
  }
}
