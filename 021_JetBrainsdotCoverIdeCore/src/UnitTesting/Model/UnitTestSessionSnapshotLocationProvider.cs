/*
 * Places unit test session coverage snapshots in a per-solution folder under the host folder. The
 * session id itself serves as the relative directory, and the id is recovered from that
 * directory's name.
 */
namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  using Interface;
  using ProjectModel;
  using Util;

  [SolutionComponent]
  internal class UnitTestSessionSnapshotLocationProvider : IUnitTestSessionSnapshotLocationProvider
  {
    private const string UnitTestSessionSnapshotsFolder = "UnitTestSessionCoverageSnapshots";

    private readonly FileSystemPath myRootDirectory;

    public UnitTestSessionSnapshotLocationProvider(ISolution solution, Application.IApplicationHost applicationHost)
    {
      // The hash of the solution file path keeps solutions that share a name in separate folders.
      var solutionKey = string.Format("_{0}.{1}",
        solution.Name,
        StringUtil.GetPlatformIndependentHashCode(solution.SolutionFilePath.FullPath));

      myRootDirectory = applicationHost.GetHostFolder()/UnitTestSessionSnapshotsFolder/solutionKey;
    }

    public FileSystemPath GetRootDirectory()
    {
      return myRootDirectory;
    }

    public RelativePath GetSessionSnapshotDirectory(string sessionId)
    {
      return (RelativePath)sessionId;
    }

    public bool TryGetSessionIdByDirectory(RelativePath directory, out string sessionId)
    {
      // Any directory is accepted, and its last name component is returned as the session id.
      sessionId = directory.Name;

      return true;
    }
  }
}
