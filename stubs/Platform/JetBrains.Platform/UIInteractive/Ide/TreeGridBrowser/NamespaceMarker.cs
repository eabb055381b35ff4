// Stand-in for the IDE platform (namespace JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser): files import this
// namespace but call none of its members, so it holds no stand-in type.
namespace JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser
{
  internal static class NamespaceMarker
  {
  }
}
