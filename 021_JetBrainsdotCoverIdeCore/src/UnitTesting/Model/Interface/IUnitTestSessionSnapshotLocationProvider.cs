/*
 * Gives the root folder for session coverage snapshots and maps session ids to relative
 * directories and back.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface
{
  using Util;

  public interface IUnitTestSessionSnapshotLocationProvider
  {
    FileSystemPath GetRootDirectory();

    RelativePath GetSessionSnapshotDirectory(string sessionId);

    bool TryGetSessionIdByDirectory(RelativePath directory, out string sessionId);
  }
}
