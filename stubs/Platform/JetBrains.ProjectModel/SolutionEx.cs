// Stand-in for the IDE platform's project model (what a solution tells besides its interface's members: its folder,
// lifetime, projects, components and the look-ups of its elements): read from the stand-in's Solution; another
// solution gives none.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Components;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public static class SolutionEx
  {
    extension(ISolution solution)
    {
      public FileSystemPath SolutionDirectory => (solution as Solution)?.SolutionDirectory;
    }

    public static T TryGetComponent<T>(this ISolution solution) where T : class => ComponentContainerEx.TryGetComponent<T>(solution);

    /// <summary>The solution's lifetime: a component <see cref="LifetimeDefinition"/> ends it; else the one it was
    /// opened for.</summary>
    public static Lifetime GetLifetime(this ISolution solution) =>
      (solution as ComponentContainer)?.TryGetComponent<LifetimeDefinition>()?.Lifetime ?? (solution as Solution)?.Lifetime ?? Lifetime.Eternal;

    public static Lifetime GetLifetime(this IProjectModelElement element) => element.GetSolution()?.GetLifetime() ?? Lifetime.Eternal;

    /// <summary>Every project of the solution, solution folders included.</summary>
    public static ICollection<IProject> GetAllProjects(this ISolution solution) => (solution as Solution)?.Projects ?? new List<IProject>();

    /// <summary>Every component of the type.</summary>
    public static IEnumerable<T> GetComponents<T>(this IComponentContainer container) =>
      (container as ComponentContainer)?.GetAllComponents().OfType<T>().ToList() ?? new List<T>();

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
        foreach (var subItem in folder.GetSubItems().OfType<IProjectItem>())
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
        if (item is IProjectFolder folder)
          foreach (var subItem in folder.GetSubItems().OfType<IProjectItem>().Where(x => !(x is IProject)))
            pending.Push(subItem);
      }
      return result;
    }
  }
}
