namespace JetBrains.Common.Util.Metadata
{
  /// <summary>The metadata helpers live in Navigation; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}
