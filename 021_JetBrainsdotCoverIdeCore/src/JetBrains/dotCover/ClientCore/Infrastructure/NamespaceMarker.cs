namespace JetBrains.dotCover.ClientCore.Infrastructure
{
  /// <summary>
  /// Files import this namespace but use nothing from it; it holds no other type.
  /// </summary>
  internal static class NamespaceMarker
  {
  }
}
