// Stand-in for the IDE platform's project model (JetBrains.ProjectModel: IProjectModelElement, IProjectFolder,
// IProject, Project, SolutionFolder, ProjectProperties, ProjectKind, ProjectUtil, RecursiveProjectVisitor): the
// elements of an open solution — solution folders and projects with their kind and project file — and the visitor
// that walks them. Plain: they hold what they are given.
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface IProjectModelElement
  {
    string Name { get; }
  }

  public interface IProjectFolder : IProjectModelElement
  {
    IList<IProjectModelElement> GetSubItems();
  }

  public enum ProjectKind { PHYSICAL, SOLUTION_FOLDER, MISC_FILES_PROJECT, WEB_SITE, VIRTUAL }

  public class ProjectProperties
  {
    public ProjectProperties(ProjectKind projectKind, bool shownInUserView = false)
    {
      ProjectKind = projectKind;
      ShownInUserView = shownInUserView;
    }

    public ProjectKind ProjectKind { get; }

    /// <summary>Whether the project shows in the user's view of the solution though it is no physical project.</summary>
    public bool ShownInUserView { get; }
  }

  public interface IProject : IProjectFolder
  {
    ProjectProperties ProjectProperties { get; }

    /// <summary>Null for a project without a project file.</summary>
    IProjectFile ProjectFile { get; }

    FileSystemPath ProjectFileLocation { get; }
  }

  public class Project : IProject, IProjectFile
  {
    private readonly List<IProjectModelElement> myItems = new List<IProjectModelElement>();

    /// <summary>A project of the file at the location; an empty location makes a project without a file.</summary>
    public Project(string name, FileSystemPath location, ProjectProperties properties)
    {
      Name = name;
      ProjectFileLocation = location ?? FileSystemPath.Empty;
      ProjectProperties = properties;
    }

    /// <summary>A project without a file that builds the assembly of the name, to the file (null when not known).</summary>
    public Project(string name, string outputAssemblyName, FileSystemPath outputFilePath = null)
      : this(name, FileSystemPath.Empty, new ProjectProperties(ProjectKind.PHYSICAL))
    {
      OutputAssemblyName = outputAssemblyName;
      OutputFilePath = outputFilePath;
    }

    public string Name { get; }
    public ProjectProperties ProjectProperties { get; }
    public FileSystemPath ProjectFileLocation { get; }
    public string OutputAssemblyName { get; }
    public FileSystemPath OutputFilePath { get; }

    /// <summary>False once the project has left the solution.</summary>
    public bool IsValid { get; set; } = true;
    public IProjectFile ProjectFile => ProjectFileLocation.IsEmpty ? null : this;
    FileSystemPath IProjectFile.Location => ProjectFileLocation;
    public IList<IProjectModelElement> GetSubItems() => myItems;
    public override string ToString() => Name;
  }

  public class SolutionFolder : IProjectFolder
  {
    private readonly List<IProjectModelElement> myItems = new List<IProjectModelElement>();

    public SolutionFolder(string name) { Name = name; }

    public string Name { get; }
    public IList<IProjectModelElement> GetSubItems() => myItems;
    public override string ToString() => Name;
  }

  public static class ProjectUtil
  {
    public static bool IsProjectFromUserView(IProject project) => project.ProjectProperties.ShownInUserView;
  }

  /// <summary>Walks a solution's folders depth-first and visits each project in them.</summary>
  public class RecursiveProjectVisitor
  {
    public virtual void VisitSolution(ISolution solution) => VisitItems(solution.GetSubItems());

    public virtual void VisitProjectFolder(IProjectFolder folder) => VisitItems(folder.GetSubItems());

    private void VisitItems(IEnumerable<IProjectModelElement> items)
    {
      foreach (var item in items)
      {
        if (item is IProject project)
          VisitProject(project);
        else if (item is IProjectFolder subFolder)
          VisitProjectFolder(subFolder);
      }
    }

    public virtual void VisitProject(IProject project)
    {
    }
  }
}
