// Stand-in for the maker's utility library (JetBrains.Util.FileSystemDefinition): the path separator, temporary folders.
using System;

namespace JetBrains.Util
{
  public static class FileSystemDefinition
  {
    public static char DirectorySeparatorChar => System.IO.Path.DirectorySeparatorChar;

    /// <summary>How path strings compare on this system: ignoring case on Windows, exactly elsewhere.</summary>
    public static StringComparer PathStringEquality { get; } =
      System.IO.Path.DirectorySeparatorChar == '\\' ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

    /// <summary>Creates a new, empty folder named prefix plus a random part inside the parent folder.</summary>
    public static FileSystemPath CreateTemporaryDirectory(FileSystemPath parent, string prefix = null)
    {
      parent.CreateDirectory();
      var directory = parent.Combine((prefix ?? "") + Guid.NewGuid().ToString("N").Substring(0, 8));
      directory.CreateDirectory();
      return directory;
    }

    public static FileSystemPath GetTempPath() => FileSystemPath.Parse(System.IO.Path.GetTempPath());
  }
}
