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

  public interface IProjectProperties
  {
    ProjectKind ProjectKind { get; }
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
