// Stand-in for the IDE platform (namespace JetBrains.UI.PopupLayout.Placement): files import this namespace but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.UI.PopupLayout.Placement
{
  internal static class NamespaceMarker
  {
  }
}
