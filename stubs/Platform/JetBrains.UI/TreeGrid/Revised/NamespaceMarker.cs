// Stand-in for the IDE platform's tree grid (JetBrains.UI.TreeGrid.Revised).
namespace JetBrains.UI.TreeGrid.Revised
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
