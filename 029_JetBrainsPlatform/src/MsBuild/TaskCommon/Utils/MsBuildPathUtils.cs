/*
 * Turns backslashes into forward slashes, so a\b\c.cs becomes a/b/c.cs.
 */
namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public static class MsBuildPathUtils
  {
    public static string NormalizeSeparators(this string path)
    {
      return path.Replace('\\', '/');
    }
  }
}
