// Stand-in for the IDE platform's change tracking (JetBrains.Application.changes).
namespace JetBrains.Application.changes
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
