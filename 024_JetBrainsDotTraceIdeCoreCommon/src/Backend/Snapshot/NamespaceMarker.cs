namespace JetBrains.DotTrace.Ide.Core.Common.Backend.Snapshot
{
  /// <summary>Files import this namespace of the profiler's IDE core; the types they use from it live elsewhere.</summary>
  internal static class NamespaceMarker
  {
  }
}
