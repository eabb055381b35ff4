// Stand-in for the IDE platform's component ordering (namespace JetBrains.Application.Components.Ordering): 025's files import it but call none of its members, so it holds no
// stand-in type.
namespace JetBrains.Application.Components.Ordering
{
  internal static class NamespaceMarker
  {
  }
}
