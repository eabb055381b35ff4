namespace JetBrains.Profiler.Identities
{
  /// <summary>
  /// Files import this namespace; the core identity they name is the profiler sessions' own
  /// (JetBrains.Profiler.Profile.CoreIdentity, in 032), so it holds no other type.
  /// </summary>
  internal static class NamespaceMarker
  {
  }
}
