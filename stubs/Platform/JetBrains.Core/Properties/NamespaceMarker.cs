// Stand-in for the IDE platform (namespace JetBrains.Core.Properties): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.Core.Properties
{
  internal static class NamespaceMarker
  {
  }
}
