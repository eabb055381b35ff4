// Stand-in for the IDE platform's document managers (JetBrains.DocumentManagers.impl.ProjectFileDocumentChange): an
// edit of the document of a project file, as the change manager reports it.
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;

namespace JetBrains.DocumentManagers.impl
{
  public class ProjectFileDocumentChange : DocumentChange
  {
    public ProjectFileDocumentChange(IProjectFile projectFile, DocumentChange change)
      : base(change.Document, change.OldExtent, change.NewText, change.OldModificationStamp, change.NewModificationStamp)
    {
      ProjectFile = projectFile;
    }

    public IProjectFile ProjectFile { get; }
  }
}
