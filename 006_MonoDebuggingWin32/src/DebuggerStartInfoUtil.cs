using System;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
  public static class DebuggerStartInfoUtil
  {
    [NotNull]
    public static FileSystemPath PrepareWorkingDirectory([NotNull] this DebuggerStartInfo startInfo)
    {
      if (startInfo == null)
        throw new ArgumentNullException(nameof (startInfo));
      FileSystemPath path2;
      // With no working directory given, the command's folder is used, so "C:\app\run.exe" gives
      // "C:\app". If the command doesn't parse or has no parent, the temp directory is used.
      if (string.IsNullOrEmpty(startInfo.WorkingDirectory))
      {
        FileSystemPath path1 = FileSystemPath.TryParse(startInfo.Command);
        if (!path1.IsNullOrEmpty())
          path1 = path1.Parent;
        path2 = !path1.IsNullOrEmpty() ? path1 : FileSystemDefinition.GetTempPath();
      }
      else
        path2 = FileSystemPath.Parse(startInfo.WorkingDirectory);
      // Both checks apply whichever branch produced the path.
      path2.AssertIsAbsolute();
      path2.AssertIsOSCompatible();
      return path2;
    }
  }
}
