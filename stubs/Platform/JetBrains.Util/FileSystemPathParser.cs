// Stand-in for the maker's utility library (JetBrains.Util.FileSystemPathParser): the path syntax characters, and
// paths written with this system's separators.
namespace JetBrains.Util
{
  public static class FileSystemPathParser
  {
    public const char DOT = '.';

    /// <summary>The path with '/' and '\' as this system's separator, without repeated or trailing separators (a
    /// leading pair of a network path stays).</summary>
    public static string Normalize(string path, bool keepTrailingSeparator)
    {
      var separator = System.IO.Path.DirectorySeparatorChar;
      var builder = new System.Text.StringBuilder(path.Length);
      foreach (var c in path)
      {
        var next = c == '/' || c == '\\' ? separator : c;
        if (next == separator && builder.Length > 1 && builder[builder.Length - 1] == separator) continue;
        builder.Append(next);
      }
      if (!keepTrailingSeparator && builder.Length > 1 && builder[builder.Length - 1] == separator) builder.Length--;
      return builder.ToString();
    }
  }
}
