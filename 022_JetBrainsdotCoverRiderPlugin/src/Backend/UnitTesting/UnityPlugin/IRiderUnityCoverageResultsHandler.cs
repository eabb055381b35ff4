using JetBrains.Profiler.Profile;
using JetBrains.Util;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  /// <summary>
  /// What the Unity coverage service reports while the editor runs tests under coverage.
  /// </summary>
  public interface IRiderUnityCoverageResultsHandler
  {
    /// <summary>
    /// A raw snapshot was written; the file is its index.
    /// </summary>
    void OnSnapshotDone(FileSystemPath indexFile);

    void OnLogDone(FileSystemPath logFile);

    void OnAlert(string message, AlertSeverity severity);
  }
}
