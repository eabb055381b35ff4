/*
 * Maps a document to the file system path of its project file; the result is null when the
 * document manager knows no project file for the document.
 */
using JetBrains.DocumentManagers;
using JetBrains.DocumentModel;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model
{
  [SolutionComponent]
  public class DocumentContextProvider : IDocumentContextProvider
  {
    private readonly DocumentManager myDocumentManager;

    public DocumentContextProvider(DocumentManager documentManager)
    {
      myDocumentManager = documentManager;
    }

    public FileSystemPath TryGetSourceFilePath(IDocument document) => myDocumentManager.TryGetProjectFile(document)?.Location;
  }
}
