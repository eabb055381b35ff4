// Stand-in for the maker's older protocol library's utilities (see ImplNamespace.cs) (namespace JetBrains.Platform.RdFramework.Util): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Platform.RdFramework.Util
{
  internal static class NamespaceMarker
  {
  }
}
