// Stand-in for the IDE platform (namespace JetBrains.Application.UI.Controls.ResultView): files import this namespace
// but call none of its members, so it holds no stand-in type.
namespace JetBrains.Application.UI.Controls.ResultView
{
  internal static class NamespaceMarker
  {
  }
}
