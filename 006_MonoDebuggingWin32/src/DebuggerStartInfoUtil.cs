/*
 * Works out the directory a debuggee should start in from its DebuggerStartInfo, then asserts that
 * the result is absolute and OS-compatible before returning it.
 */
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
      FileSystemPath workingDirectory;
      // When WorkingDirectory is empty, the parent folder of Command is used. For example, Command
      // C:\app\run.exe gives C:\app. If Command doesn't parse to a path, the temp path is used
      // instead.
      if (string.IsNullOrEmpty(startInfo.WorkingDirectory))
      {
        FileSystemPath commandPath = FileSystemPath.TryParse(startInfo.Command);
        if (!commandPath.IsNullOrEmpty())
          commandPath = commandPath.Parent;
        workingDirectory = !commandPath.IsNullOrEmpty() ? commandPath : FileSystemDefinition.GetTempPath();
      }
      else
        workingDirectory = FileSystemPath.Parse(startInfo.WorkingDirectory);
      workingDirectory.AssertIsAbsolute();
      workingDirectory.AssertIsOSCompatible();
      return workingDirectory;
    }
  }
}
