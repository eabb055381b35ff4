// Stand-in for the IDE platform (JetBrains.Application.Settings.Implementation).
namespace JetBrains.Application.Settings.Implementation
{
  /// <summary>Files import this namespace but call none of its members, so it holds no stand-in type.</summary>
  internal static class NamespaceMarker
  {
  }
}
