// Stand-in for the IDE platform (namespace JetBrains.ReSharper.Feature.Services.Psi): files import this namespace but
// call none of its members, so it holds no stand-in type.
namespace JetBrains.ReSharper.Feature.Services.Psi
{
  internal static class NamespaceMarker
  {
  }
}
