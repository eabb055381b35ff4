namespace JetBrains.Common.Timeline.EventLog.Interface
{
  /// <summary>The timeline's event log; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}
