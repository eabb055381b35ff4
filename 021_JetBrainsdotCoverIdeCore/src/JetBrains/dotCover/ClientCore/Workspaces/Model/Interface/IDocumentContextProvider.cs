using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  public interface IDocumentContextProvider
  {
    /// <summary>
    /// The source file the document is of, or null.
    /// </summary>
    FileSystemPath TryGetSourceFilePath(IDocument document);
  }
}
