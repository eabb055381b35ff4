// Stand-in for the IDE platform's toolbar actions (namespace JetBrains.Application.UI.ActionSystem.ToolbarActions): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.UI.ActionSystem.ToolbarActions
{
  internal static class NamespaceMarker
  {
  }
}
