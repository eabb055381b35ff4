// Stand-in for the IDE platform (namespace JetBrains.UI.BindableControl): files import this namespace but call none of
// its members, so it holds no stand-in type.
namespace JetBrains.UI.BindableControl
{
  internal static class NamespaceMarker
  {
  }
}
