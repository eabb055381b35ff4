// Stand-in for the IDE platform's themed icons (namespace JetBrains.Application.UI.Icons.ThemedIcons): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.UI.Icons.ThemedIcons
{
  internal static class NamespaceMarker
  {
  }
}
