namespace JetBrains.Common.Util.DataPipes.Impl
{
  /// <summary>The data pipes' implementations live beside their factories; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}
