// Stand-in for the IDE (JetBrains.UI.Components).
namespace JetBrains.UI.Components
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
