// Stand-in for the IDE platform's document manager (JetBrains.DocumentManagers.DocumentManager): the documents of
// project files. Plain: a document is read from its file when first asked for; each of its edits is announced before
// it is made and reported to the change manager after.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application.changes;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers.impl;
using JetBrains.DocumentModel;
using JetBrains.DocumentModel.Impl;
using JetBrains.ProjectModel;

namespace JetBrains.DocumentManagers
{
  public class DocumentManager : IChangeProvider
  {
    private readonly ChangeManager myChangeManager;
    private readonly Dictionary<IProjectFile, DocumentImpl> myDocuments = new Dictionary<IProjectFile, DocumentImpl>();

    public DocumentManager(ChangeManager changeManager)
    {
      myChangeManager = changeManager;
    }

    public ISignal<DocumentChange> BeforeAnyDocumentChanged { get; } = new Signal<DocumentChange>("DocumentManager.BeforeAnyDocumentChanged");

    public IChangeProvider ChangeProvider => this;

    public IDocument GetOrCreateDocument(IProjectFile projectFile)
    {
      lock (myDocuments)
      {
        if (myDocuments.TryGetValue(projectFile, out var document)) return document;
        document = new DocumentImpl(projectFile.Location.FullPath, File.ReadAllText(projectFile.Location.FullPath));
        document.BeforeDocumentChanged.Advise(Lifetimes.Lifetime.Eternal, BeforeAnyDocumentChanged.Fire);
        document.DocumentChanged.Advise(Lifetimes.Lifetime.Eternal,
          change => myChangeManager.OnProviderChanged(this, new ProjectFileDocumentChange(projectFile, change)));
        myDocuments[projectFile] = document;
        return document;
      }
    }

    public IProjectFile TryGetProjectFile(IDocument document)
    {
      lock (myDocuments)
        return myDocuments.FirstOrDefault(pair => pair.Value == document).Key;
    }

    /// <summary>The project file of the document, or null.</summary>
    public IProjectFile GetProjectFile(IDocument document) => TryGetProjectFile(document);

    /// <summary>The manager reports changes and hears none.</summary>
    public object Execute(IChangeMap changeMap) => null;
  }
}
