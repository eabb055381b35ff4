namespace JetBrains.DotTrace.Ide.Core.Common.Services
{
  /// <summary>Files import this namespace of the profiler's IDE core; the types they use from it live elsewhere.</summary>
  internal static class NamespaceMarker
  {
  }
}
