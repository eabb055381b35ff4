// Stand-in for the maker's data-flow library (JetBrains.DataFlow.Impl): files import this namespace but call none of
// its members, so it holds no stand-in type.
namespace JetBrains.DataFlow.Impl
{
  internal static class NamespaceMarker
  {
  }
}
