// Stand-in for the IDE platform's layout (namespace JetBrains.Platform.Layout): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Platform.Layout
{
  internal static class NamespaceMarker
  {
  }
}
