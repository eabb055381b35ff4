// Stand-in for the IDE platform's WPF shell (namespace JetBrains.Platform.Shell): files import this namespace but call
// none of its members, so it holds no stand-in type.
namespace JetBrains.Platform.Shell
{
  internal static class NamespaceMarker
  {
  }
}
