// Stand-in for the maker's utility library's reflection helpers (namespace JetBrains.Util.Reflection): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Util.Reflection
{
  internal static class NamespaceMarker
  {
  }
}
