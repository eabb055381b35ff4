// Stand-in for the maker's utility library (JetBrains.Util.FileSystemPathParser): the path syntax characters.
namespace JetBrains.Util
{
  public static class FileSystemPathParser
  {
    public const char DOT = '.';
  }
}
