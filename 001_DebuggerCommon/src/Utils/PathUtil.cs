/*
 * Reduces a path to its last segment by scanning backwards for a separator, without checking for
 * invalid path characters.
 */
using System.IO;
using JetBrains.Annotations;

namespace Debugger.Common.Utils
{
  public static class PathUtil
  {
    [NotNull]
    public static string GetShortNameWithoutCheckInvalidPathChars([NotNull] string fullPath)
    {
      int length = fullPath.Length;
      int index = length;
      // The scan runs from the end, so "C:\dir\a.dll" gives "a.dll", "C:a.dll" stops at the volume
      // colon, and a trailing separator gives an empty string.
      while (--index >= 0)
      {
        char ch = fullPath[index];
        if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
          return fullPath.Substring(index + 1, length - index - 1);
      }
      // With no separator at all, the input itself comes back.
      return fullPath;
    }
  }
}
