// Stand-in for the IDE platform (JetBrains.Application.Persistence).
namespace JetBrains.Application.Persistence
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
