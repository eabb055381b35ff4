/*
 * Reports a file as saved to a handler each time the file-system tracker sees it changed or added.
 * Each report carries the file's SHA-1, hashed from its current contents on disk. The subscription
 * lasts as long as the given lifetime.
 */
using System;
using System.IO;
using JetBrains.Application.FileSystemTracker;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  /// <summary>
  /// A file is saved when the file system reports it written; its SHA-1 is taken from the disk.
  /// </summary>
  [SolutionComponent]
  public class DocumentSavedStatesProvider : IDocumentSavedStatesProvider
  {
    private readonly IFileSystemTracker myFileSystemTracker;

    public DocumentSavedStatesProvider(IFileSystemTracker fileSystemTracker)
    {
      myFileSystemTracker = fileSystemTracker;
    }

    public void AdviceSavedStateChanges(Lifetime lifetime, FileSystemPath filePath, Action<DocumentSavedStateEventArgs> handler)
    {
      myFileSystemTracker.AdviseFileChanges(lifetime, filePath, delta =>
      {
        // The && binds tighter than ||, so the callback returns for any change other than CHANGED
        // or ADDED. It also returns when the file no longer exists, for example when it was
        // deleted right after a write.
        if (delta.ChangeType != FileSystemChangeType.CHANGED && delta.ChangeType != FileSystemChangeType.ADDED || !filePath.ExistsFile)
          return;
        byte[] checksum;
        // The whole file is hashed inside the change callback, and both the hash object and the
        // stream are disposed before the handler runs.
        using (var algorithm = ChecksumAlgorithmsHelper.CreateHashAlgorithm(HashAlgorithms.Sha1))
        using (var stream = File.OpenRead(filePath.FullPath))
          checksum = algorithm.ComputeHash(stream);
        handler(new DocumentSavedStateEventArgs(filePath, new DocumentChecksum(HashAlgorithms.Sha1, checksum)));
      });
    }
  }
}
