// Stand-in for the IDE platform's file system tracker (JetBrains.Application.FileSystemTracker.IFileSystemTracker):
// reports changes of files on disk.
using System;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Application.FileSystemTracker
{
  public interface IFileSystemTracker
  {
    void AdviseFileChanges(Lifetime lifetime, FileSystemPath path, Action<FileSystemChangeDelta> handler);
  }
}
