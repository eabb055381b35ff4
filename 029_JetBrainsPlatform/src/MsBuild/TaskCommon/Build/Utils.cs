/*
 * Joins an exception's message and stack trace with a newline.
 */
using System;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public static class Utils
  {
    public static string AsString(this Exception ex)
    {
      return $"{ex.Message}\n{ex.StackTrace}";
    }
  }
}
