namespace JetBrains.Common.Util.Shell.Viewers
{
  /// <summary>
  /// Opens a snapshot in its viewer.
  /// </summary>
  public class OpenSnapshotUtil
  {
  }
}
