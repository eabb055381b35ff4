// Stand-in for the IDE platform (namespace JetBrains.UI.PreviewControl): files import this namespace but call none of
// its members, so it holds no stand-in type.
namespace JetBrains.UI.PreviewControl
{
  internal static class NamespaceMarker
  {
  }
}
