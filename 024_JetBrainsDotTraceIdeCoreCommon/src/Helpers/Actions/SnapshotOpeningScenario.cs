namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  /// <summary>Where a snapshot is opened from; the statistics record it.</summary>
  public enum SnapshotOpeningScenario
  {
    Other,
    Dialog,
    Continuous,
    SessionLaunch,
    EventLog,
  }
}
