using System;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  public class DocumentSavedStateEventArgs : EventArgs
  {
    public DocumentSavedStateEventArgs(FileSystemPath filePath, DocumentChecksum checksum)
    {
      FilePath = filePath;
      Checksum = checksum;
    }

    public FileSystemPath FilePath { get; }

    /// <summary>
    /// The checksum of the file as it was saved.
    /// </summary>
    public DocumentChecksum Checksum { get; }
  }

  public interface IDocumentSavedStatesProvider
  {
    /// <summary>
    /// Calls the handler each time the file is saved, while the lifetime lives.
    /// </summary>
    void AdviceSavedStateChanges(Lifetime lifetime, FileSystemPath filePath, Action<DocumentSavedStateEventArgs> handler);
  }
}
