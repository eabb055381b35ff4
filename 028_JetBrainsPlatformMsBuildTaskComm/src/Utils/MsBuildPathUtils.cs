/*
 * Converts each backslash in a path string into a forward slash.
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
