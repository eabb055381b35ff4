// Stand-in for the IDE platform's project model (JetBrains.ProjectModel and its References namespace: pointers,
// persistent ids, items, modules, languages, module references, ProjectVisitor): the solution's files and module
// references, with persistent ids, pointers and visitors. Plain: the elements hold what they are given (see
// IProject.cs and ProjectModelElements.cs); nothing reads a project file. The
// assemblies, which name the metadata reader's assembly names, are in stubs/PlatformIde.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ProjectModel.References.Impl;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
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

  public interface IModule : IProjectModelElement
  {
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

    public virtual void VisitProjectSdkReference(SdkReferenceImpl sdkReferenceImpl)
    {
    }

    public virtual void VisitAssemblyToAssemblyReference(IAssemblyToAssemblyReference reference)
    {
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
