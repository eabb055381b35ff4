namespace JetBrains.DotTrace.Ide.Core.Common.Model.UnifiedTrace.Backend.UI.Presenters
{
  /// <summary>Files import this namespace of the profiler's IDE core; the types they use from it live elsewhere.</summary>
  internal static class NamespaceMarker
  {
  }
}
