// Stand-in for the maker's utility library (JetBrains.Util.PersistentMap): files import this namespace but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.Util.PersistentMap
{
  internal static class NamespaceMarker
  {
  }
}
