// Stand-in for the maker's utility library (JetBrains.Util.TemporaryDirectoriesHelper): a folder under the system's
// temporary folder that is deleted when the lifetime ends.
using System.IO;
using JetBrains.Lifetimes;

namespace JetBrains.Util
{
  public static class TemporaryDirectoriesHelper
  {
    public static string CreateTemporaryDirectory(Lifetime lifetime, RelativePath relativePath)
    {
      var directory = Path.Combine(Path.GetTempPath(), relativePath.FullPath);
      Directory.CreateDirectory(directory);
      lifetime.OnTermination(() =>
      {
        if (Directory.Exists(directory)) Directory.Delete(directory, true);
      });
      return directory;
    }
  }
}
