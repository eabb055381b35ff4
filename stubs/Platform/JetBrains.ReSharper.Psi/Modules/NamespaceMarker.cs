// Stand-in for the IDE platform (namespace JetBrains.ReSharper.Psi.Modules): files import this namespace but call none
// of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Psi.Modules
{
  internal static class NamespaceMarker
  {
  }
}
