// Stand-in for the IDE's front-end context menus (namespace JetBrains.IDE.UI.Services.ContextMenu): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.IDE.UI.Services.ContextMenu
{
  internal static class NamespaceMarker
  {
  }
}
