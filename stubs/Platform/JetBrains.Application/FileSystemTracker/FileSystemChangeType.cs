// Stand-in for the IDE platform's file system tracker (JetBrains.Application.FileSystemTracker.FileSystemChangeType).

namespace JetBrains.Application.FileSystemTracker
{
  public enum FileSystemChangeType
  {
    ADDED,
    CHANGED
  }
}
