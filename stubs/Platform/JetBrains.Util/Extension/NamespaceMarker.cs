// Stand-in for the maker's utility library's extensions (namespace JetBrains.Util.Extension): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Util.Extension
{
  internal static class NamespaceMarker
  {
  }
}
