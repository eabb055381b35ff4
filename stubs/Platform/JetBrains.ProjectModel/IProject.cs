// Stand-in for the IDE platform's project model (JetBrains.ProjectModel: IProjectModelElement, IProjectFolder,
// IProject, Project, SolutionFolder, ProjectProperties, ProjectKind, ProjectUtil, RecursiveProjectVisitor): the
// elements of an open solution — solution folders and projects with their kind, project file, items and module
// references — and the visitor that walks them. Plain: they hold what they are given (the item and reference classes
// are in ProjectModelElements.cs, the other interfaces in ProjectModel.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface IProjectModelElement
  {
    string Name { get; }
    ISolution GetSolution();
    bool IsValid();
    IProjectModelElementPointer CreatePointer();
    void Accept(ProjectVisitor visitor);
  }

  public interface IProjectFolder : IProjectItem
  {
    IList<IProjectModelElement> GetSubItems();
  }

  public enum ProjectKind
  {
    PHYSICAL,
    REGULAR_PROJECT = PHYSICAL,
    SOLUTION_FOLDER,
    SOLUTION_FOLDER_PRJ_KIND = SOLUTION_FOLDER,
    MISC_FILES_PROJECT,
    WEB_SITE,
    VIRTUAL
  }

  public class ProjectProperties
  {
    public ProjectProperties(ProjectKind projectKind, bool shownInUserView = false, ProjectLanguage language = ProjectLanguage.CSHARP)
    {
      ProjectKind = projectKind;
      ShownInUserView = shownInUserView;
      DefaultLanguage = projectKind == ProjectKind.SOLUTION_FOLDER ? ProjectLanguage.UNKNOWN : language;
    }

    public ProjectKind ProjectKind { get; }

    /// <summary>Whether the project shows in the user's view of the solution though it is no physical project.</summary>
    public bool ShownInUserView { get; }

    public ProjectLanguage DefaultLanguage { get; }
  }

  public interface IProject : IProjectFolder, IModule
  {
    ProjectProperties ProjectProperties { get; }

    /// <summary>Null for a project without a project file.</summary>
    IProjectFile ProjectFile { get; }

    FileSystemPath ProjectFileLocation { get; }
    Guid Guid { get; }
    IEnumerable<IProjectToModuleReference> GetAllModuleReferences();
  }

  /// <summary>A project (or a solution folder) of the file at its location; it is valid while its solution holds it
  /// (always, when it belongs to none).</summary>
  public class Project : ProjectFolder, IProject
  {
    private readonly List<IProjectToModuleReference> myReferences = new List<IProjectToModuleReference>();
    private ProjectFile myProjectFile;

    /// <summary>A project of the file at the location; an empty location makes a project without a file.</summary>
    public Project(string name, FileSystemPath location, ProjectProperties properties) : base(null, name, location)
    {
      ProjectProperties = properties;
      Guid = Guid.NewGuid();
      OutputAssemblyName = name;
    }

    /// <summary>A project without a file that builds the assembly of the name, to the file (null when not known).</summary>
    public Project(string name, string outputAssemblyName, FileSystemPath outputFilePath = null)
      : this(name, FileSystemPath.Empty, new ProjectProperties(ProjectKind.PHYSICAL))
    {
      OutputAssemblyName = outputAssemblyName;
      OutputFilePath = outputFilePath;
    }

    /// <summary>A project of the solution (a solution folder when of that kind).</summary>
    public Project(ISolution solution, string name, FileSystemPath projectFile = null, ProjectKind kind = ProjectKind.REGULAR_PROJECT)
      : base(solution, name, projectFile)
    {
      ProjectProperties = new ProjectProperties(kind);
      Guid = Guid.NewGuid();
      OutputAssemblyName = name;
    }

    public ProjectProperties ProjectProperties { get; }
    public FileSystemPath ProjectFileLocation => Location;
    public Guid Guid { get; set; }
    public string OutputAssemblyName { get; set; }
    public FileSystemPath OutputFilePath { get; }

    public IProjectFile ProjectFile => ProjectFileLocation.IsEmpty ? null : myProjectFile ?? (myProjectFile = new ProjectFile(Solution, ProjectFileLocation));

    public override IProject GetProject() => this;
    public override bool IsValid() => Solution == null || Solution.GetAllProjects().Contains(this);
    public override string GetPersistentID() => Location.IsEmpty ? "Project:" + Name : Location.FullPath;
    public IEnumerable<IProjectToModuleReference> GetAllModuleReferences() => myReferences.ToList();

    public ProjectToProjectReference AddProjectReference(string targetProjectName)
    {
      var reference = new ProjectToProjectReference(this, targetProjectName);
      myReferences.Add(reference);
      return reference;
    }

    public bool RemoveReference(IProjectToModuleReference reference) => myReferences.Remove(reference);

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProject(this);
  }

  public class SolutionFolder : ProjectFolder
  {
    public SolutionFolder(string name) : base(null, name)
    {
    }
  }

  public static class ProjectUtil
  {
    /// <summary>Whether the user sees the project as a project of the solution: a regular project, a web site, or
    /// one shown in the user's view.</summary>
    public static bool IsProjectFromUserView(this IProject project) =>
      project != null && (project.ProjectProperties.ShownInUserView || project.ProjectProperties.ProjectKind == ProjectKind.REGULAR_PROJECT ||
                          project.ProjectProperties.ProjectKind == ProjectKind.WEB_SITE);

    /// <summary>Whether the project has no code model: a solution folder, or a project of no known language.</summary>
    public static bool IsProjectWithoutPsi(this IProject project) =>
      project.ProjectProperties.ProjectKind == ProjectKind.SOLUTION_FOLDER || project.ProjectProperties.DefaultLanguage == ProjectLanguage.UNKNOWN;

    public static bool IsWinJSProjectKind(this IProject project) => project.ProjectProperties.DefaultLanguage == ProjectLanguage.JAVASCRIPT;

    /// <summary>The project of an item or a reference (a project is its own).</summary>
    public static IProject GetProject(this IProjectElement element) =>
      element is IProjectItem item ? item.GetProject() : (element as IProjectToModuleReference)?.OwnerModule;

    /// <summary>The path of an item as the user sees it: the project's name and the folders down to the item.</summary>
    public static string GetPresentableProjectPath(this IProjectItem item)
    {
      var names = new List<string>();
      for (IProjectItem current = item; current != null; current = current is IProject ? null : current.ParentFolder)
        names.Insert(0, current.Name);
      return string.Join("\\", names);
    }
  }

  /// <summary>Visits an element and everything under it: a solution's top-level items, a folder's items, a project's
  /// items and references.</summary>
  public class RecursiveProjectVisitor : ProjectVisitor
  {
    public override void VisitSolution(ISolution solution)
    {
      foreach (var item in solution.GetSubItems().ToList())
        item.Accept(this);
    }

    public override void VisitProjectItem(IProjectItem projectItem)
    {
      if (projectItem is IProjectFolder folder)
        foreach (var item in folder.GetSubItems().ToList())
          item.Accept(this);
      if (projectItem is IProject project)
        foreach (var reference in project.GetAllModuleReferences())
          reference.Accept(this);
    }
  }
}
