/*
 * Converts a path string through FileSystemPath.TryParse and offers one static shared instance.
 */
using JetBrains.Util;

namespace Mono.Debugging.Client
{
  public class FileSystemPathConverter : IDebugPathConverter
  {
    public static FileSystemPathConverter Instance = new FileSystemPathConverter();

    public FileSystemPath Convert(string path) => FileSystemPath.TryParse(path);
  }
}
