/*
 * Runs three diagram demonstrations in a fixed order, each inside its own DiagramHost that is
 * disposed when it ends. The first loads a solution and builds its architecture graph and view,
 * then takes a snapshot of the graph to a temporary XML file. It then changes the solution, reads
 * the snapshot back, binds it to the changed solution and prints the diff. The second builds a
 * code model from this assembly's reflected sample types, shows their dependency graph and groups
 * it by namespace. The third builds an assembly graph from the program's folder. All listings are
 * sorted with ordinal comparison, so repeated runs print the same text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Diagramming.SampleShop.Services;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers;
using JetBrains.ReSharper.Features.Diagramming;
using JetBrains.ReSharper.Features.Diagramming.Assemblies;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace Diagramming
{
  /// <summary>
  /// Runs the diagrams of parts 027/035 without their windows, on a real solution and on real compiled code:
  /// <list type="number">
  /// <item>architecture: loads the solution file (or the project files) given, builds the solution's architecture
  /// graph, prints each project's references (direct and transitive) and the grouping by solution folders, then saves
  /// the graph, changes the solution (a project removed, one added), reads the saved graph back, binds it to the changed
  /// solution and prints the difference;</item>
  /// <item>types: reads the sample shop's compiled types (SampleShop/*.cs) into the code model and prints the type
  /// dependency diagram of its services, by kind, and grouped by namespaces.</item>
  /// </list>
  /// With no arguments the solution file is the first *.sln found in the folders above the program.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Copied to a list so that a solution file found on disk can be appended when no arguments
      // are given.
      var inputs = args.ToList();
      if (inputs.Count == 0)
      {
        // Searches the program's folder and each folder above it, as far as the root, for a .sln
        // file.
        var solutionFile = FindSolutionFile(AppDomain.CurrentDomain.BaseDirectory);
        if (solutionFile == null)
        {
          Console.Error.WriteLine("usage: Diagramming [solution.sln | project files...]");
          // Exit code 2 is returned only when there are no arguments and no solution file was
          // found.
          return 2;
        }
        inputs.Add(solutionFile);
      }

      // Main returns 0 whenever these calls return normally, whatever they print.
      ShowArchitecture(inputs, Console.Out);
      Console.WriteLine();
      ShowTypes(Console.Out);
      Console.WriteLine();
      ShowAssemblies(AppDomain.CurrentDomain.BaseDirectory, "Diagramming", Console.Out);
      return 0;
    }

    public static void ShowArchitecture(IList<string> inputs, TextWriter output)
    {
      // The host is named after the first input without its extension, for example
      // "C:\src\Shop.sln" gives "Shop".
      using (var host = new DiagramHost(Path.GetFileNameWithoutExtension(inputs[0])))
      {
        var solution = host.Solution;
        // Only a single path ending in .sln, in any letter case, is loaded as a solution file. Two
        // or more paths go to LoadProjectFiles, even if they are all .sln files.
        if (inputs.Count == 1 && inputs[0].EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
          SolutionLoader.LoadSolutionFile(solution, inputs[0]);
        else
          SolutionLoader.LoadProjectFiles(solution, inputs);

        var manager = host.ArchitectureGraphManager;
        var graph = manager.BuildFromSolution(solution);
        // Only projects for which IsProjectFromUserView holds are passed to the view and
        // considered for the focus below.
        var projects = solution.GetAllProjects().Where(project => project.IsProjectFromUserView()).ToList();
        // References are the IProjectModelEdge edges and longer paths are the ModulesPathEdge
        // edges; any other edge type is not counted.
        output.WriteLine("== Architecture of {0}: {1} projects, {2} references, {3} longer paths", solution.Name,
          graph.Nodes.Count, graph.Edges.OfType<IProjectModelEdge>().Count(), graph.Edges.OfType<ModulesPathEdge>().Count());

        // WriteReferences and WriteGroups read this view model, not the raw graph, so they see
        // only what the view keeps.
        var view = manager.GetViewModel(graph, new GraphInputSettings(projects, true, ArchitectureGroupings.SolutionFolders, false, false));
        output.WriteLine("References (-> direct, ~> also reached through others):");
        WriteReferences(view, output);
        output.WriteLine("Solution folders:");
        WriteGroups(view, output);

        // The focus is the project with the most module references, with ties broken by name. For
        // example, if A and B each have 3 references and C has 2, the focus is A. With no
        // user-view projects the method returns here, before any snapshot is taken.
        var focused = projects.OrderByDescending(project => project.GetAllModuleReferences().Count()).ThenBy(project => project.Name).FirstOrDefault();
        if (focused == null) return;

        // A GUID in "N" form, 32 hex digits with no dashes, gives each run its own file name in
        // the temp folder.
        var snapshot = Path.Combine(Path.GetTempPath(), "architecture-" + Guid.NewGuid().ToString("N") + ".argr");
        try
        {
          // The graph is written before ChangeSolution runs, so the snapshot holds the solution as
          // it was loaded.
          host.GraphPersistence.WriteToXml(FileSystemPath.Parse(snapshot), graph);
          ChangeSolution(solution, focused, output);
          var document = new XmlDocument();
          document.Load(snapshot);
          var saved = host.GraphPersistence.ReadGraphFromXml(document);
          output.WriteLine("== Snapshot read back: {0} projects, {1} references", saved.Nodes.Count, saved.Edges.OfType<IProjectModelEdge>().Count());
          // The snapshot is bound to the solution that has already been changed, and only then is
          // its diff read.
          saved.BindToCurrentSolution(solution);
          var diff = saved.DiffToCurrentSolution;
          output.WriteLine("   new since the snapshot: {0}", Describe(diff.NewElements));
          output.WriteLine("   gone since the snapshot: {0}", Describe(diff.ElementsToRemove));
        }
        finally
        {
          // Runs even when writing, reading or binding throws, so the temporary snapshot never
          // outlives the method.
          File.Delete(snapshot);
        }
      }
    }

    public static void ShowTypes(TextWriter output)
    {
      using (var host = new DiagramHost("SampleShop"))
      {
        // The model is fed with this assembly's own types whose namespace starts with
        // Diagramming.SampleShop. A type with no namespace gives null, which fails the == true
        // test.
        var builder = new CodeModelBuilder(host.Solution, host.PsiServices);
        var shopTypes = typeof(OrderService).Assembly.GetTypes().Where(type => type.Namespace?.StartsWith("Diagramming.SampleShop", StringComparison.Ordinal) == true);
        var project = builder.AddProject("SampleShop", shopTypes);

        // No second argument is passed. The graph and title the viewer produced are read back
        // afterwards through LastGraph and LastTitle.
        host.TypesViewer.ShowTypesDependencies(new IProjectModelElement[] {project}, null);
        var graph = host.TypesViewer.LastGraph;
        // Only type element nodes are counted as types.
        output.WriteLine("== {0}: {1} types", host.TypesViewer.LastTitle, graph.Nodes.OfType<ITypeElementNode>().Count());
        WriteTypeEdges(graph, output);

        // The grouping is applied to the same graph object, so WriteGroups then finds its group
        // nodes.
        host.GroupingManager.GroupGraph(graph, ArchitectureGroupings.Namespaces);
        output.WriteLine("Grouped by namespaces:");
        WriteGroups(graph, output);
      }
    }

    /// <summary>The assembly dependencies of an assembly of the folder: the assemblies it references, resolved where
    /// they are in the folder, and theirs.</summary>
    public static void ShowAssemblies(string folder, string assemblyName, TextWriter output)
    {
      using (var host = new DiagramHost("Assemblies"))
      {
        // Assembly models are keyed by name; if the named assembly is not in the folder, nothing
        // at all is printed.
        var assemblies = AssemblyModelBuilder.FromFolder(host.Solution, folder);
        if (!assemblies.TryGetValue(assemblyName, out var start)) return;
        var graph = AssemblyGraphBuilder.Build(new[] {start}, NullProgressIndicator.Instance,
          new AssemblyToAssemblyReferencesResolveManager(FileSystemPath.Parse(folder)));
        // Found and missing assemblies are told apart only by the "(unresolved)" marker in a
        // node's name.
        output.WriteLine("== Assemblies {0} depends on: {1} found, {2} not in the folder", assemblyName,
          graph.Nodes.Count(node => !node.Name.Contains("(unresolved)")), graph.Nodes.Count(node => node.Name.Contains("(unresolved)")));
        // Only nodes with outgoing edges get a line. Each target name is cut to its first line,
        // and a target whose name has the unresolved marker gets a "?" after it.
        foreach (var node in graph.Nodes.Where(node => node.Outcoming.Count > 0).OrderBy(node => node.Name, StringComparer.Ordinal))
          output.WriteLine("  {0} -> {1}", FirstLine(node.Name), string.Join(", ", node.Outcoming.Select(edge => FirstLine(edge.Target.Name) +
            (edge.Target.Name.Contains("(unresolved)") ? "?" : "")).OrderBy(name => name, StringComparer.Ordinal)));
      }
    }

    /// <summary>
    /// Takes the text before the first '\n' and trims it, which also drops a trailing '\r', so
    /// "a\r\nb" gives "a".
    /// </summary>
    private static string FirstLine(string text) => text.Split('\n')[0].Trim();

    /// <summary>Removes a project the focused one references (else the focused one) and adds a project that references
    /// the focused one.</summary>
    private static void ChangeSolution(SolutionElement solution, IProject focused, TextWriter output)
    {
      // Takes the first project-to-project reference that resolves to a project. If none resolves,
      // the focused project itself is the one removed.
      var removed = focused.GetAllModuleReferences().OfType<IProjectToProjectReference>().Select(reference => reference.ResolveResult())
        .FirstOrDefault(project => project != null) ?? focused;
      solution.RemoveProject(removed);
      (removed.ParentFolder as ProjectFolder)?.RemoveItem((ProjectImpl) removed);
      var added = solution.AddProject(new ProjectImpl(solution, "NewTool", FileSystemPath.Parse(Path.Combine(Path.GetTempPath(), "NewTool", "NewTool.csproj"))));
      // The new project references the focused one only when the focused project is still in the
      // solution.
      if (removed != focused) added.AddProjectReference(focused.Name);
      output.WriteLine("== Changed the solution: removed {0}, added {1}", removed.Name, added.Name);
    }

    private static void WriteReferences(IDiagramGraph view, TextWriter output)
    {
      foreach (var node in view.Nodes.OrderBy(node => node.Name, StringComparer.Ordinal))
      {
        // Only edges that are also in the view's edge set are listed, so edges the view leaves out
        // are skipped.
        var edges = node.Outcoming.OfType<IProjectModelEdge>().Where(view.Edges.Contains).OrderBy(edge => edge.Target.Name, StringComparer.Ordinal).ToList();
        if (edges.Count == 0) continue;
        // Prints, for example, "App ->Core ~>Util", where Util is reached transitively.
        output.WriteLine("  {0} {1}", node.Name, string.Join(" ", edges.Select(edge => (edge.Type == DependencyType.Transitive ? "~>" : "->") + edge.Target.Name)));
      }
    }

    private static void WriteGroups(IDiagramGraph graph, TextWriter output)
    {
      foreach (var group in graph.GroupNodes.OrderBy(group => group.Name, StringComparer.Ordinal))
        output.WriteLine("  [{0}] {1}", group.Name, Names(group.NestedElements));
    }

    private static void WriteTypeEdges(IDiagramGraph graph, TextWriter output)
    {
      foreach (var edge in graph.Edges.OfType<TypesRelationEdge>().OrderBy(edge => edge.Source.Name, StringComparer.Ordinal).ThenBy(edge => edge.Target.Name, StringComparer.Ordinal))
        output.WriteLine("  {0} -{1}-> {2}", edge.Source.Name, edge.Type, edge.Target.Name);
    }

    private static string Describe(IEnumerable<IDiagramGraphElement> elements)
    {
      // An edge is shown as "Source->Target". An edge with a null target shows as "Source->".
      var list = elements.Select(element => element is IDiagramGraphEdge edge ? edge.Source.Name + "->" + edge.Target?.Name : element.Name)
        .OrderBy(name => name, StringComparer.Ordinal).ToList();
      // An empty set is printed as the word "nothing", not as an empty string.
      return list.Count == 0 ? "nothing" : string.Join(", ", list);
    }

    private static string Names(IEnumerable<IDiagramGraphElement> elements) =>
      string.Join(", ", elements.Select(element => element.Name).OrderBy(name => name, StringComparer.Ordinal));

    /// <summary>
    /// Returns the full path of the ordinally first .sln in the nearest folder that has one, or
    /// null if no folder up to the root has one.
    /// </summary>
    private static string FindSolutionFile(string directory)
    {
      for (var current = new DirectoryInfo(directory); current != null; current = current.Parent)
      {
        var found = current.GetFiles("*.sln").OrderBy(file => file.Name, StringComparer.Ordinal).FirstOrDefault();
        if (found != null) return found.FullName;
      }
      return null;
    }
  }
}
