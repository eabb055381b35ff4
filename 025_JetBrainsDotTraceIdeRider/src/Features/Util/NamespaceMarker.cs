namespace JetBrains.DotTrace.Ide.Rider.Features.Util
{
  /// <summary>The views' utilities; the types its files use from here live in the data pipes and the host's helpers.</summary>
  internal static class NamespaceMarker
  {
  }
}
