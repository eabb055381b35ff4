// Stand-in for the IDE platform (namespace JetBrains.UI.Image; kept out of JetBrains.Platform.Stubs and
// JetBrains.Platform.Wpf.Stubs, whose JetBrains.UI types name an Image class): files import this namespace but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.UI.Image
{
  internal static class NamespaceMarker
  {
  }
}
