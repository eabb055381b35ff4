// Stand-in for the IDE platform's solution caches (JetBrains.ProjectModel.Caches.ISolutionCaches): the folder where a
// solution's caches lie. Plain: the folder given to it.
using JetBrains.Util;

namespace JetBrains.ProjectModel.Caches
{
  public class SolutionCaches : ISolutionCaches
  {
    private readonly FileSystemPath myCacheFolder;

    public SolutionCaches(FileSystemPath cacheFolder)
    {
      myCacheFolder = cacheFolder;
    }

    public FileSystemPath GetCacheFolder() => myCacheFolder;
  }
}
