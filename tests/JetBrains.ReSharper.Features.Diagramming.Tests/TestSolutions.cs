using System.Collections.Generic;
using System.Linq;
using Diagramming;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using Xunit;

// Each diagram host sets the shell's one instance, so the test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  /// <summary>Small solutions made in code: projects (in solution folders when named "Folder/Project") with the
  /// references given as "From->To".</summary>
  public static class TestSolutions
  {
    public static IDictionary<string, ProjectImpl> Create(DiagramHost host, string[] projects, params string[] references)
    {
      var solution = host.Solution;
      var result = new Dictionary<string, ProjectImpl>();
      var folders = new Dictionary<string, ProjectImpl>();
      foreach (var path in projects)
      {
        var parts = path.Split('/');
        ProjectImpl parent = null;
        for (var i = 0; i < parts.Length - 1; i++)
        {
          var folderKey = string.Join("/", parts.Take(i + 1));
          if (!folders.TryGetValue(folderKey, out var folder))
          {
            folders[folderKey] = folder = solution.AddProject(new ProjectImpl(solution, parts[i], null, ProjectKind.SOLUTION_FOLDER));
            parent?.AddItem(folder);
          }
          parent = folder;
        }
        var name = parts[parts.Length - 1];
        var project = solution.AddProject(new ProjectImpl(solution, name, JetBrains.Util.FileSystemPath.Parse("/solution/" + name + "/" + name + ".csproj")));
        parent?.AddItem(project);
        result[name] = project;
      }
      foreach (var reference in references)
      {
        var ends = reference.Split(new[] {"->"}, System.StringSplitOptions.None);
        result[ends[0]].AddProjectReference(ends[1]);
      }
      return result;
    }
  }
}
