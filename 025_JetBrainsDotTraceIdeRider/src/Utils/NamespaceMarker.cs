namespace JetBrains.DotTrace.Ide.Rider.Utils
{
  /// <summary>The bridge's utilities; the types its files use from here live in the data pipes and the host's helpers.</summary>
  internal static class NamespaceMarker
  {
  }
}
