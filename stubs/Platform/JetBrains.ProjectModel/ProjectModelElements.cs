// Stand-in for the IDE platform's project model (JetBrains.ProjectModel: element bases, folders, module references;
// JetBrains.ProjectModel.Impl.SolutionElement, ProjectImpl): plain folders and module references that hold what they
// are given, their persistent ids (a project's is its file's path, or its name when it has none; an item's and a
// reference's are made from its project's) and pointers that find an element again by its id.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.Components;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel.Impl;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public abstract class ProjectElementBase : IProjectElement
  {
    protected ProjectElementBase(ISolution solution, string name)
    {
      Solution = solution;
      Name = name;
    }

    public ISolution Solution { get; }
    public string Name { get; }
    public ISolution GetSolution() => Solution;
    public abstract bool IsValid();
    public abstract string GetPersistentID();
    public abstract void Accept(ProjectVisitor visitor);
    public IProjectModelElementPointer CreatePointer() => new PersistentIdPointer(GetPersistentID());
    public override string ToString() => Name;
  }

  /// <summary>Finds the element with the persistent id in a solution.</summary>
  public sealed class PersistentIdPointer : IProjectModelElementPointer
  {
    private readonly string myId;

    public PersistentIdPointer(string id)
    {
      myId = id;
    }

    public IProjectModelElement GetValidProjectElement(ISolution solution) => solution?.FindElementByPersistentID(myId);
  }

  public abstract class ProjectItemBase : ProjectElementBase, IProjectItem
  {
    protected ProjectItemBase(ISolution solution, string name, FileSystemPath location) : base(solution, name)
    {
      Location = location ?? FileSystemPath.Empty;
    }

    public FileSystemPath Location { get; }
    public IProjectFolder ParentFolder { get; internal set; }
    public virtual IProject GetProject() => ParentFolder?.GetProject();
    public override bool IsValid() => ParentFolder is ProjectFolder folder && folder.IsValid() && folder.GetSubItems().Contains(this);
    public override string GetPersistentID() => ParentFolder?.GetPersistentID() + "/" + Name;
  }

  public class ProjectFolder : ProjectItemBase, IProjectFolder
  {
    private readonly List<IProjectModelElement> myItems = new List<IProjectModelElement>();

    public ProjectFolder(ISolution solution, string name, FileSystemPath location = null) : base(solution, name, location)
    {
    }

    public IList<IProjectModelElement> GetSubItems() => myItems;

    /// <summary>Moves the item here from the folder (or the solution's top level) that held it.</summary>
    public T AddItem<T>(T item) where T : ProjectItemBase
    {
      if (item.ParentFolder is ProjectFolder old) old.RemoveItem(item);
      else item.Solution?.GetSubItems().Remove(item);
      myItems.Add(item);
      item.ParentFolder = this;
      return item;
    }

    public bool RemoveItem(ProjectItemBase item)
    {
      if (item.ParentFolder == this) item.ParentFolder = null;
      return myItems.Remove(item);
    }

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectFolder(this);
  }

  public abstract class ProjectToModuleReferenceBase : ProjectElementBase, IProjectToModuleReference
  {
    protected ProjectToModuleReferenceBase(Project owner, string name) : base(owner.Solution, name)
    {
      Owner = owner;
    }

    protected Project Owner { get; }
    public IProject OwnerModule => Owner;
    public IModule ResolveResult() => ResolveModule();
    protected abstract IModule ResolveModule();
    public override bool IsValid() => Owner.IsValid() && Owner.GetAllModuleReferences().Contains(this);
    public override string GetPersistentID() => Owner.GetPersistentID() + "->" + Name;
  }

  /// <summary>A reference to the project of the given name, resolved in the solution each time.</summary>
  public class ProjectToProjectReference : ProjectToModuleReferenceBase, IProjectToProjectReference
  {
    public ProjectToProjectReference(Project owner, string targetProjectName) : base(owner, targetProjectName)
    {
    }

    public new IProject ResolveResult() => Solution.GetAllProjects().FirstOrDefault(project => project.Name == Name && project.IsValid());
    protected override IModule ResolveModule() => ResolveResult();
    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectToProjectReference(this);
  }
}

namespace JetBrains.ProjectModel.Impl
{
  /// <summary>The solution as the host's class names it; the stand-in's <see cref="Solution"/> does the work.</summary>
  public class SolutionElement : Solution
  {
    public SolutionElement(string name) : base(name)
    {
    }
  }

  /// <summary>A project as the host's class names it; the stand-in's <see cref="Project"/> does the work.</summary>
  public class ProjectImpl : Project
  {
    public ProjectImpl(ISolution solution, string name, FileSystemPath projectFile = null, ProjectKind kind = ProjectKind.REGULAR_PROJECT)
      : base(solution, name, projectFile, kind)
    {
    }
  }
}
