// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IPsiSourceFile and its extensions): a document or a
// project file as the code model knows it, with its syntax trees.
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.ReSharper.Psi
{
  /// <summary>A source file of a document whose tree the code model holds, or of a project file with its own tree.</summary>
  public class PsiSourceFile : IPsiSourceFile
  {
    private readonly IPsiServices myServices;
    private readonly IPsiFiles myFiles;

    public PsiSourceFile(IDocument document, IPsiFiles files)
    {
      Document = document;
      myFiles = files;
      Name = document?.Moniker;
    }

    public PsiSourceFile(IPsiServices services, IPsiModule module, IProjectFile projectFile, string name)
    {
      myServices = services;
      myFiles = services.Files;
      PsiModule = module;
      ProjectFile = projectFile;
      Name = name;
      PrimaryFile = new PsiFile(services);
    }

    public string Name { get; }
    public IPsiModule PsiModule { get; }
    public IDocument Document { get; }
    public IProjectFile ProjectFile { get; }
    public ProjectFileType LanguageType { get; set; }

    /// <summary>The tree of a project file's source file; null for a document's.</summary>
    public PsiFile PrimaryFile { get; }

    public bool IsValid() => true;
    public IPsiServices GetPsiServices() => myServices;

    public IFile GetPsiFile(PsiLanguageType language, DocumentRange range) => (IFile) PrimaryFile ?? myFiles.GetDocumentFile(Document, null);

    public override string ToString() => Name;
  }

  public static class PsiSourceFileEx
  {
    /// <summary>The document's source file, or null when the code model has no tree of it.</summary>
    public static IPsiSourceFile GetPsiSourceFile(this IDocument document, ISolution solution)
    {
      var files = solution.GetPsiServices().Files;
      return files.GetDocumentFile(document, null) == null ? null : new PsiSourceFile(document, files);
    }

    /// <summary>The project file the source file is made from, or null.</summary>
    public static IProjectFile ToProjectFile(this IPsiSourceFile sourceFile) => (sourceFile as PsiSourceFile)?.ProjectFile;

    /// <summary>The context the file's references resolve in; here the universal one.</summary>
    public static JetBrains.Metadata.Reader.API.IModuleReferenceResolveContext GetResolveContext(this IPsiSourceFile sourceFile) =>
      JetBrains.Metadata.Reader.API.UniversalModuleReferenceContext.Instance;

    public static IFile GetPrimaryPsiFile(this IPsiSourceFile sourceFile) => sourceFile.GetPsiServices().Files.GetPrimaryPsiFile(sourceFile);

    /// <summary>The source file of the project file in its solution's code model, or null.</summary>
    public static IPsiSourceFile ToSourceFile(this IProjectFile projectFile)
    {
      var solution = projectFile?.GetSolution() as JetBrains.Application.Components.ComponentContainer;
      return (solution?.TryGetComponent<IPsiServices>() as PsiServices)?.GetSourceFile(projectFile);
    }
  }
}
