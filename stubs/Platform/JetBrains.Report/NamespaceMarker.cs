// Stand-in for the maker's reporting library (JetBrains.Report): files import this namespace but call none of its
// members, so it holds no stand-in type.
namespace JetBrains.Report
{
  internal static class NamespaceMarker
  {
  }
}
