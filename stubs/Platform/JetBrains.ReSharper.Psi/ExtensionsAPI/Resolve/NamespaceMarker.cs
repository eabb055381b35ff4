// Stand-in for the IDE platform (namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve): files import this namespace
// but call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve
{
  internal static class NamespaceMarker
  {
  }
}
