// Stand-in for the IDE platform's file system tracker (JetBrains.Application.FileSystemTracker.FileSystemTracker).
// Plain: the host reports each change it sees through OnFileChanged.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Application.FileSystemTracker
{
  public class FileSystemTracker : IFileSystemTracker
  {
    private readonly List<KeyValuePair<FileSystemPath, Action<FileSystemChangeDelta>>> myHandlers = new List<KeyValuePair<FileSystemPath, Action<FileSystemChangeDelta>>>();

    public void AdviseFileChanges(Lifetime lifetime, FileSystemPath path, Action<FileSystemChangeDelta> handler)
    {
      var entry = new KeyValuePair<FileSystemPath, Action<FileSystemChangeDelta>>(path, handler);
      lifetime.Bracket(() => { lock (myHandlers) myHandlers.Add(entry); }, () => { lock (myHandlers) myHandlers.Remove(entry); });
    }

    public void OnFileChanged(FileSystemChangeDelta delta)
    {
      KeyValuePair<FileSystemPath, Action<FileSystemChangeDelta>>[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var entry in handlers)
        if (entry.Key == delta.OldPath || entry.Key == delta.NewPath)
          entry.Value(delta);
    }
  }
}
