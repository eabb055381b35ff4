// Stand-in for the IDE platform's file system tracker (JetBrains.Application.FileSystemTracker.FileSystemChangeDelta):
// one change of a file.
using JetBrains.Util;

namespace JetBrains.Application.FileSystemTracker
{
  public class FileSystemChangeDelta
  {
    public FileSystemChangeDelta(FileSystemChangeType changeType, FileSystemPath oldPath, FileSystemPath newPath)
    {
      ChangeType = changeType;
      OldPath = oldPath;
      NewPath = newPath;
    }

    public FileSystemChangeType ChangeType { get; }
    public FileSystemPath OldPath { get; }
    public FileSystemPath NewPath { get; }
  }
}
