// Stand-in for the IDE platform's project model (JetBrains.ProjectModel and its References namespace):
// the solution's projects, folders, files and module references, with persistent ids, pointers and visitors.
// Plain: the elements hold what they are given (see ProjectModelElements.cs); nothing reads a project file. The
// assemblies, which name the metadata reader's assembly names, are in stubs/PlatformIde.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ProjectModel.References.Impl;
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

  /// <summary>Finds its element again in a (reloaded) solution.</summary>
  public interface IProjectModelElementPointer
  {
    IProjectModelElement GetValidProjectElement(ISolution solution);
  }

  /// <summary>An element with an id that stays the same when the solution is reloaded.</summary>
  public interface IProjectElement : IProjectModelElement
  {
    string GetPersistentID();
  }

  public interface IProjectItem : IProjectElement
  {
    FileSystemPath Location { get; }
    IProjectFolder ParentFolder { get; }
    IProject GetProject();
  }

  public interface IProjectFolder : IProjectItem
  {
    ICollection<IProjectItem> GetSubItems();
  }

  public interface IModule : IProjectModelElement
  {
  }

  public enum ProjectKind
  {
    REGULAR_PROJECT,
    SOLUTION_FOLDER,
    SOLUTION_FOLDER_PRJ_KIND = SOLUTION_FOLDER,
    WEB_SITE,
    MISC_FILES_PROJECT
  }

  public enum ProjectLanguage
  {
    UNKNOWN,
    CSHARP,
    VBASIC,
    CPP,
    JAVASCRIPT,
    FSHARP
  }

  public interface IProjectProperties
  {
    ProjectKind ProjectKind { get; }
    ProjectLanguage DefaultLanguage { get; }
  }

  public interface IProject : IProjectFolder, IModule
  {
    Guid Guid { get; }
    IProjectProperties ProjectProperties { get; }
    IEnumerable<IProjectToModuleReference> GetAllModuleReferences();
  }

  public interface IProjectToModuleReference : IProjectElement
  {
    IProject OwnerModule { get; }
    IModule ResolveResult();
  }

  public interface IProjectToProjectReference : IProjectToModuleReference
  {
    new IProject ResolveResult();
  }

  public interface IProjectToAssemblyReference : IProjectToModuleReference
  {
  }

  /// <summary>Visits project-model elements; each element calls the method of its kind, which by default goes on to
  /// the method of the more general kind (a project is a folder, a folder an item).</summary>
  public abstract class ProjectVisitor
  {
    public virtual void VisitSolution(ISolution solution)
    {
    }

    public virtual void VisitProjectItem(IProjectItem projectItem)
    {
    }

    public virtual void VisitProjectFolder(IProjectFolder projectFolder) => VisitProjectItem(projectFolder);

    public virtual void VisitProject(IProject project) => VisitProjectFolder(project);

    public virtual void VisitProjectFile(IProjectFile projectFile)
    {
      if (projectFile is IProjectItem item) VisitProjectItem(item);
    }

    public virtual void VisitProjectToProjectReference(IProjectToProjectReference reference)
    {
    }

    public virtual void VisitProjectToAssemblyReference(IProjectToAssemblyReference reference)
    {
    }

    public virtual void VisitProjectSdkReference(SdkReferenceImpl sdkReferenceImpl)
    {
    }

    public virtual void VisitAssemblyToAssemblyReference(IAssemblyToAssemblyReference reference)
    {
    }
  }

  /// <summary>Visits an element and everything under it: a folder's items, a project's items and references.</summary>
  public class RecursiveProjectVisitor : ProjectVisitor
  {
    /// <summary>Visits the top-level projects (those in no solution folder); they visit the rest.</summary>
    public override void VisitSolution(ISolution solution)
    {
      foreach (var project in solution.GetAllProjects())
        if (project.ParentFolder == null)
          project.Accept(this);
    }

    public override void VisitProjectItem(IProjectItem projectItem)
    {
      if (projectItem is IProjectFolder folder)
        foreach (var item in folder.GetSubItems())
          item.Accept(this);
      if (projectItem is IProject project)
        foreach (var reference in project.GetAllModuleReferences())
          reference.Accept(this);
    }
  }

  public static class ProjectUtil
  {
    /// <summary>Whether the user sees the project as a project of the solution: a regular project or a web site.</summary>
    public static bool IsProjectFromUserView(this IProject project) =>
      project != null && (project.ProjectProperties.ProjectKind == ProjectKind.REGULAR_PROJECT || project.ProjectProperties.ProjectKind == ProjectKind.WEB_SITE);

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
}

namespace JetBrains.ProjectModel.References.Impl
{
  /// <summary>A reference to an SDK; the parts only skip it.</summary>
  public class SdkReferenceImpl
  {
  }
}

namespace JetBrains.ProjectModel.Model2.Assemblies.Interfaces
{
  /// <summary>A reference of one assembly to another, as the project visitors see it (the assemblies' stand-ins, in
  /// stubs/PlatformIde, give its target).</summary>
  public interface IAssemblyToAssemblyReference
  {
  }
}
