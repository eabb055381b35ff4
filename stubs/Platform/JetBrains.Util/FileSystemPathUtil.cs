// Stand-in for the maker's utility library (JetBrains.Util.FileSystemPathUtil): the separator of the current OS paths.
namespace JetBrains.Util
{
  public static class FileSystemPathUtil
  {
    public static readonly char PathSeparatorChar = System.IO.Path.DirectorySeparatorChar;
  }
}
