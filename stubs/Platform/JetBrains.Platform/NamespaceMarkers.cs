// Stand-in for the IDE platform's ETW and Windows interop namespaces (JetBrains.Platform.Etw,
// JetBrains.Platform.Interop.WinApi): files import them but call none of their members, so they hold no stand-in type.
namespace JetBrains.Platform.Etw
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.Interop.WinApi
{
  internal static class NamespaceMarker
  {
  }
}
