// Stand-in for the IDE platform (namespace JetBrains.Util.Text): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.Util.Text
{
  internal static class NamespaceMarker
  {
  }
}
