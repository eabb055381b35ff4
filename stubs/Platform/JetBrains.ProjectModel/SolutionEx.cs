// Stand-in for the IDE platform's project model (what a solution tells besides its interface's members: its file and
// folder, lifetime, projects and components): read from the stand-in's Solution; another solution gives none.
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
      public FileSystemPath SolutionFilePath => (solution as Solution)?.SolutionFilePath;
      public FileSystemPath SolutionDirectory => (solution as Solution)?.SolutionDirectory;
    }

    public static Lifetime GetLifetime(this ISolution solution) => (solution as Solution)?.Lifetime ?? Lifetime.Eternal;

    public static IEnumerable<IProject> GetAllProjects(this ISolution solution) => (solution as Solution)?.Projects ?? new IProject[0];

    /// <summary>Every component of the type.</summary>
    public static IEnumerable<T> GetComponents<T>(this IComponentContainer container) =>
      (container as ComponentContainer)?.GetAllComponents().OfType<T>().ToList() ?? new List<T>();
  }
}
