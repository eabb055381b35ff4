// Stand-in for the IDE platform (namespace JetBrains.UI.PopupLayout): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.UI.PopupLayout
{
  internal static class NamespaceMarker
  {
  }
}
