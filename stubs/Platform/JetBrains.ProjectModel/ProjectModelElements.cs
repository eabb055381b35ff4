// Stand-in for the IDE platform's project model (JetBrains.ProjectModel): plain projects, folders, files, module
// references that hold what they are given, their persistent ids (a project's is its file's path, or
// its name when it has none; an item's and a reference's are made from its project's), pointers that find an element
// again by its id, and the solution's look-ups.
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
    private readonly List<IProjectItem> myItems = new List<IProjectItem>();

    public ProjectFolder(ISolution solution, string name, FileSystemPath location = null) : base(solution, name, location)
    {
    }

    public ICollection<IProjectItem> GetSubItems() => myItems.ToList();

    public T AddItem<T>(T item) where T : ProjectItemBase
    {
      myItems.Add(item);
      item.ParentFolder = this;
      return item;
    }

    public bool RemoveItem(ProjectItemBase item) => myItems.Remove(item);

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectFolder(this);
  }

  public class ProjectFile : ProjectItemBase, IProjectFile
  {
    public ProjectFile(ISolution solution, FileSystemPath location) : base(solution, location.Name, location)
    {
    }

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectFile(this);
  }

  public class ProjectProperties : IProjectProperties
  {
    public ProjectProperties(ProjectKind kind, ProjectLanguage language = ProjectLanguage.CSHARP)
    {
      ProjectKind = kind;
      DefaultLanguage = kind == ProjectKind.SOLUTION_FOLDER ? ProjectLanguage.UNKNOWN : language;
    }

    public ProjectKind ProjectKind { get; }
    public ProjectLanguage DefaultLanguage { get; }
  }

  /// <summary>A solution that holds its projects (solution folders included).</summary>
  public class ProjectModelSolution : SolutionElement
  {
    private readonly List<IProject> myProjects = new List<IProject>();

    public ProjectModelSolution(string name) : base(name)
    {
    }

    public ICollection<IProject> Projects
    {
      get { lock (myProjects) return myProjects.ToList(); }
    }

    public T AddProject<T>(T project) where T : IProject
    {
      lock (myProjects) myProjects.Add(project);
      return project;
    }

    public bool RemoveProject(IProject project)
    {
      lock (myProjects) return myProjects.Remove(project);
    }
  }

  public abstract class ProjectToModuleReferenceBase : ProjectElementBase, IProjectToModuleReference
  {
    protected ProjectToModuleReferenceBase(ProjectImpl owner, string name) : base(owner.Solution, name)
    {
      Owner = owner;
    }

    protected ProjectImpl Owner { get; }
    public IProject OwnerModule => Owner;
    public IModule ResolveResult() => ResolveModule();
    protected abstract IModule ResolveModule();
    public override bool IsValid() => Owner.IsValid() && Owner.GetAllModuleReferences().Contains(this);
    public override string GetPersistentID() => Owner.GetPersistentID() + "->" + Name;
  }

  /// <summary>A reference to the project of the given name, resolved in the solution each time.</summary>
  public class ProjectToProjectReference : ProjectToModuleReferenceBase, IProjectToProjectReference
  {
    public ProjectToProjectReference(ProjectImpl owner, string targetProjectName) : base(owner, targetProjectName)
    {
    }

    public new IProject ResolveResult() => Solution.GetAllProjects().FirstOrDefault(project => project.Name == Name && project.IsValid());
    protected override IModule ResolveModule() => ResolveResult();
    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectToProjectReference(this);
  }

  public class ProjectToAssemblyReference : ProjectToModuleReferenceBase, IProjectToAssemblyReference
  {
    private readonly IModule myAssembly;

    public ProjectToAssemblyReference(ProjectImpl owner, IModule assembly) : base(owner, assembly.Name)
    {
      myAssembly = assembly;
    }

    protected override IModule ResolveModule() => myAssembly;
    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectToAssemblyReference(this);
  }

  public static class SolutionEx
  {
    public static T TryGetComponent<T>(this ISolution solution) where T : class =>
      JetBrains.Application.Components.ComponentContainerEx.TryGetComponent<T>(solution);

    /// <summary>Every project of the solution, solution folders included.</summary>
    public static ICollection<IProject> GetAllProjects(this ISolution solution) =>
      (solution as ProjectModelSolution)?.Projects ?? new List<IProject>();

    /// <summary>The project, item or reference with the persistent id, or null.</summary>
    public static IProjectElement FindElementByPersistentID(this ISolution solution, string id)
    {
      foreach (var project in solution.GetAllProjects())
      {
        var found = Find(project, id);
        if (found != null) return found;
      }
      return null;
    }

    private static IProjectElement Find(IProjectItem item, string id)
    {
      if (item.GetPersistentID() == id) return item;
      if (item is IProject project)
        foreach (var reference in project.GetAllModuleReferences())
          if (reference.GetPersistentID() == id) return reference;
      if (item is IProjectFolder folder)
        foreach (var subItem in folder.GetSubItems())
          if (!(subItem is IProject) && Find(subItem, id) is IProjectElement found) return found;
      return null;
    }

    public static ICollection<IProject> GetProjectsByGuid(this ISolution solution, Guid guid) =>
      solution.GetAllProjects().Where(project => project.Guid == guid).ToList();

    public static ICollection<IProjectItem> FindProjectItemsByLocation(this ISolution solution, FileSystemPath location)
    {
      var result = new List<IProjectItem>();
      var pending = new Stack<IProjectItem>(solution.GetAllProjects());
      while (pending.Count > 0)
      {
        var item = pending.Pop();
        if (item.Location == location) result.Add(item);
        if (item is IProjectFolder folder && !(item is IProject && folder != item))
          foreach (var subItem in folder.GetSubItems().Where(x => !(x is IProject)))
            pending.Push(subItem);
      }
      return result;
    }

    /// <summary>The solution's lifetime: components registered as <see cref="LifetimeDefinition"/> end it; else eternal.</summary>
    public static Lifetime GetLifetime(this ISolution solution) =>
      (solution as ComponentContainer)?.TryGetComponent<LifetimeDefinition>()?.Lifetime ?? Lifetime.Eternal;

    public static Lifetime GetLifetime(this IProjectModelElement element) => element.GetSolution()?.GetLifetime() ?? Lifetime.Eternal;
  }
}


namespace JetBrains.ProjectModel.Impl
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using JetBrains.Util;

  /// <summary>The solution as an element of the project model: it is valid always and its pointer finds the solution
  /// it is asked in.</summary>
  public class SolutionElement : Solution, IProjectModelElement
  {
    public SolutionElement(string name) : base(name)
    {
    }

    public ISolution GetSolution() => this;
    public bool IsValid() => true;
    public IProjectModelElementPointer CreatePointer() => new SolutionPointer();
    public void Accept(ProjectVisitor visitor) => visitor.VisitSolution(this);

    private sealed class SolutionPointer : IProjectModelElementPointer
    {
      public IProjectModelElement GetValidProjectElement(ISolution solution) => solution as IProjectModelElement;
    }
  }

  /// <summary>A project (or a solution folder) of a <see cref="ProjectModelSolution"/>; it is valid while the solution
  /// holds it.</summary>
  public class ProjectImpl : ProjectFolder, IProject
  {
    private readonly List<IProjectToModuleReference> myReferences = new List<IProjectToModuleReference>();

    public ProjectImpl(ISolution solution, string name, FileSystemPath projectFile = null, ProjectKind kind = ProjectKind.REGULAR_PROJECT)
      : base(solution, name, projectFile)
    {
      ProjectProperties = new ProjectProperties(kind);
      Guid = Guid.NewGuid();
      OutputAssemblyName = name;
    }

    public Guid Guid { get; set; }
    public IProjectProperties ProjectProperties { get; }
    public string OutputAssemblyName { get; set; }
    public override IProject GetProject() => this;
    public override bool IsValid() => Solution.GetAllProjects().Contains(this);
    public override string GetPersistentID() => Location.IsEmpty ? "Project:" + Name : Location.FullPath;
    public IEnumerable<IProjectToModuleReference> GetAllModuleReferences() => myReferences.ToList();

    public ProjectToProjectReference AddProjectReference(string targetProjectName)
    {
      var reference = new ProjectToProjectReference(this, targetProjectName);
      myReferences.Add(reference);
      return reference;
    }

    public ProjectToAssemblyReference AddAssemblyReference(IModule assembly)
    {
      var reference = new ProjectToAssemblyReference(this, assembly);
      myReferences.Add(reference);
      return reference;
    }

    public bool RemoveReference(IProjectToModuleReference reference) => myReferences.Remove(reference);

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProject(this);
  }

}
