using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.Util;

namespace Diagramming
{
  /// <summary>
  /// Fills a solution of the project model from a Visual Studio solution file: its projects, its solution folders
  /// (with the folders and projects nested in them), and each project's ProjectReference items as project references.
  /// A project file that is missing or can't be read gives a project without references.
  /// </summary>
  public static class SolutionLoader
  {
    private const string SolutionFolderKind = "2150E333-8FDC-42A3-9474-1A3956D46DE8";

    private static readonly Regex ourProjectLine =
      new Regex(@"^Project\(""\{(?<kind>[^}]+)\}""\)\s*=\s*""(?<name>[^""]*)""\s*,\s*""(?<path>[^""]*)""\s*,\s*""\{(?<guid>[^}]+)\}""", RegexOptions.Compiled);

    private static readonly Regex ourNestingLine = new Regex(@"^\s*\{(?<child>[^}]+)\}\s*=\s*\{(?<parent>[^}]+)\}", RegexOptions.Compiled);

    /// <summary>Adds the solution file's projects and solution folders to the solution; returns them by GUID.</summary>
    public static IDictionary<Guid, ProjectImpl> LoadSolutionFile(SolutionElement solution, string solutionFile)
    {
      var directory = Path.GetDirectoryName(Path.GetFullPath(solutionFile));
      var projects = new Dictionary<Guid, ProjectImpl>();
      var nesting = new List<KeyValuePair<Guid, Guid>>();
      var inNesting = false;
      foreach (var line in File.ReadAllLines(solutionFile))
      {
        var project = ourProjectLine.Match(line);
        if (project.Success)
        {
          var guid = Guid.Parse(project.Groups["guid"].Value);
          var isFolder = string.Equals(project.Groups["kind"].Value, SolutionFolderKind, StringComparison.OrdinalIgnoreCase);
          var path = isFolder ? null : FileSystemPath.Parse(Path.GetFullPath(Path.Combine(directory, project.Groups["path"].Value.Replace('\\', Path.DirectorySeparatorChar))));
          projects[guid] = new ProjectImpl(solution, project.Groups["name"].Value, path, isFolder ? ProjectKind.SOLUTION_FOLDER : ProjectKind.REGULAR_PROJECT) {Guid = guid};
          continue;
        }
        if (line.Trim().StartsWith("GlobalSection(NestedProjects)", StringComparison.Ordinal))
        {
          inNesting = true;
          continue;
        }
        if (inNesting && line.Trim() == "EndGlobalSection")
        {
          inNesting = false;
          continue;
        }
        var nested = inNesting ? ourNestingLine.Match(line) : null;
        if (nested != null && nested.Success)
          nesting.Add(new KeyValuePair<Guid, Guid>(Guid.Parse(nested.Groups["child"].Value), Guid.Parse(nested.Groups["parent"].Value)));
      }

      foreach (var project in projects.Values)
        solution.AddProject(project);
      foreach (var pair in nesting)
        if (projects.TryGetValue(pair.Key, out var child) && projects.TryGetValue(pair.Value, out var parent))
          parent.AddItem(child);

      AddProjectReferences(projects.Values.Where(project => project.ProjectProperties.ProjectKind == ProjectKind.REGULAR_PROJECT).ToList());
      return projects;
    }

    /// <summary>Adds the project files as projects of the solution, each in a solution folder named after the folder
    /// above its own (none when that is the common root), with their project references.</summary>
    public static IList<ProjectImpl> LoadProjectFiles(SolutionElement solution, IEnumerable<string> projectFiles)
    {
      var paths = projectFiles.Select(Path.GetFullPath).Distinct().ToList();
      var root = CommonDirectory(paths.Select(path => Path.GetDirectoryName(Path.GetDirectoryName(path))).ToList());
      var folders = new Dictionary<string, ProjectImpl>();
      var projects = new List<ProjectImpl>();
      foreach (var path in paths)
      {
        var project = solution.AddProject(new ProjectImpl(solution, Path.GetFileNameWithoutExtension(path), FileSystemPath.Parse(path)));
        projects.Add(project);
        var folderPath = Path.GetDirectoryName(Path.GetDirectoryName(path));
        if (folderPath == root) continue;
        if (!folders.TryGetValue(folderPath, out var folder))
          folders[folderPath] = folder = solution.AddProject(new ProjectImpl(solution, Path.GetFileName(folderPath), null, ProjectKind.SOLUTION_FOLDER));
        folder.AddItem(project);
      }
      AddProjectReferences(projects);
      return projects;
    }

    private static void AddProjectReferences(IList<ProjectImpl> projects)
    {
      var byPath = projects.Where(project => !project.Location.IsEmpty)
        .GroupBy(project => project.Location.FullPath, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
      foreach (var project in projects)
      {
        foreach (var include in ReadProjectReferences(project.Location.FullPath))
        {
          var targetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.Location.FullPath), include.Replace('\\', Path.DirectorySeparatorChar)));
          // A reference to a project outside the solution is named by its file, and resolves to nothing.
          var targetName = byPath.TryGetValue(targetPath, out var target) ? target.Name : Path.GetFileNameWithoutExtension(targetPath);
          project.AddProjectReference(targetName);
        }
      }
    }

    /// <summary>The Include of each ProjectReference item of the project file; none when it can't be read.</summary>
    public static IList<string> ReadProjectReferences(string projectFile)
    {
      var result = new List<string>();
      if (!File.Exists(projectFile)) return result;
      var document = new XmlDocument();
      try
      {
        document.Load(projectFile);
      }
      catch (XmlException)
      {
        return result;
      }
      foreach (XmlElement item in document.GetElementsByTagName("ProjectReference"))
      {
        var include = item.GetAttribute("Include");
        if (!string.IsNullOrEmpty(include)) result.Add(include);
      }
      return result;
    }

    private static string CommonDirectory(IList<string> directories)
    {
      if (directories.Count == 0) return "";
      var common = directories[0];
      foreach (var directory in directories.Skip(1))
        while (common.Length > 0 && !(directory + Path.DirectorySeparatorChar).StartsWith(common + Path.DirectorySeparatorChar, StringComparison.Ordinal))
          common = Path.GetDirectoryName(common) ?? "";
      return common;
    }
  }
}
