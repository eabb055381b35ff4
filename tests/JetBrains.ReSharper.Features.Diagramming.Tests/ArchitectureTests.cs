/*
 * Tests architecture diagrams. The persistent graph is built from a solution made by
 * TestSolutions.Create, where slashes in a name place the project in nested solution folders and
 * "A->B" adds a reference from A to B. GetViewModel then derives a view from it, using
 * GraphInputSettings to set the project scope, whether transitive references appear, the grouping
 * and whether path edges are shown. The loader tests write real .sln and .csproj files into a
 * temporary folder and read them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using Xunit;

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  public class ArchitectureTests
  {
    private static IArchitecturePersistentGraph Build(DiagramHost host) => host.ArchitectureGraphManager.BuildFromSolution(host.Solution);

    /// <summary>
    /// Scope is copied into a list. Grouping is always by solution folders here, and the fourth
    /// setting is always false.
    /// </summary>
    private static IArcitectureViewGraph View(DiagramHost host, IArchitecturePersistentGraph graph, IEnumerable<IProject> scope,
      bool includeTransitive = true, bool showPaths = false) =>
      host.ArchitectureGraphManager.GetViewModel(graph,
        new GraphInputSettings(scope.ToList(), includeTransitive, ArchitectureGroupings.SolutionFolders, false, showPaths));

    /// <summary>
    /// Returns null when no project edge joins the two names, and throws when more than one does.
    /// </summary>
    private static IProjectModelEdge Edge(IDiagramGraph graph, string from, string to) =>
      graph.Edges.OfType<IProjectModelEdge>().SingleOrDefault(edge => edge.Source.Name == from && edge.Target.Name == to);

    [Fact]
    public void TheGraphHasANodeForEachProjectAndAnEdgeForEachReference()
    {
      using (var host = new DiagramHost("S"))
      {
        TestSolutions.Create(host, new[] {"App", "Core", "Util", "Lonely"}, "App->Core", "Core->Util", "App->Util");
        var graph = Build(host);

        // Lonely has no references but still gets a node. Nodes are sorted here because the
        // graph's order is not relied on.
        Assert.Equal(new[] {"App", "Core", "Lonely", "Util"}, graph.Nodes.Select(node => node.Name).OrderBy(name => name));
        Assert.Equal(3, graph.Edges.OfType<IProjectModelEdge>().Count());
        Assert.All(graph.Edges.OfType<IProjectModelEdge>(), edge => Assert.Equal(DependencyType.PROJECT_DEPENDENCY, edge.Type));
        // Every project node is bound to its project.
        Assert.All(graph.Nodes.OfType<IProjectModelNode>(), node => Assert.True(node.IsBinded));
      }
    }

    [Fact]
    public void AReferenceAlsoReachedThroughOthersIsTransitiveAndCanBeLeftOut()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"App", "Core", "Util"}, "App->Core", "Core->Util", "App->Util");
        var graph = Build(host);

        var withTransitive = View(host, graph, projects.Values);
        // App reaches Util both directly and through Core, so the view marks the direct App->Util
        // edge as Transitive.
        Assert.Equal(DependencyType.Transitive, Edge(withTransitive, "App", "Util").Type);
        Assert.Equal(DependencyType.PROJECT_DEPENDENCY, Edge(withTransitive, "App", "Core").Type);
        Assert.Equal(3, withTransitive.Edges.Count);

        var withoutTransitive = View(host, graph, projects.Values, includeTransitive: false);
        Assert.Null(Edge(withoutTransitive, "App", "Util"));
        // Leaving transitive edges out removes App->Util, so three edges become two.
        Assert.Equal(2, withoutTransitive.Edges.Count);
      }
    }

    [Fact]
    public void ALongerWayBetweenProjectsIsKeptAsAPathEdgeAndShownWhenTheMiddleIsHidden()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"App", "Core", "Util"}, "App->Core", "Core->Util");
        var graph = Build(host);

        // App->Core->Util has no direct App->Util reference, yet the persistent graph stores one
        // path edge from App to Util.
        var path = graph.Edges.OfType<ModulesPathEdge>().Single();
        Assert.Equal("App", path.Source.Name);
        Assert.Equal("Util", path.Target.Name);

        // Core is left out of scope, and showPaths brings back the App-to-Util connection as the
        // path edge.
        var ends = View(host, graph, new[] {projects["App"], projects["Util"]}, showPaths: true);
        Assert.Equal(new[] {"App", "Util"}, ends.Nodes.Select(node => node.Name).OrderBy(name => name));
        Assert.Contains(ends.Edges, edge => edge is ModulesPathEdge && edge.Source.Name == "App" && edge.Target.Name == "Util");
        Assert.True(ProjectModelGraphUtils.HasAnyPath(ends));
      }
    }

    [Fact]
    public void ProjectsAreGroupedByTheirSolutionFoldersLevelByLevel()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"src/core/Core", "src/core/Util", "src/App", "Tests"}, "App->Core", "Tests->App");
        var view = View(host, Build(host), projects.Values);

        var groups = view.GroupNodes.ToDictionary(group => group.Name);
        // Only folders that hold projects become groups: core holds Core and Util, src holds App
        // and the core group, and Tests stays ungrouped.
        Assert.Equal(new[] {"core", "src"}, groups.Keys.OrderBy(name => name));
        Assert.Equal(new[] {"Core", "Util"}, groups["core"].NestedElements.Select(element => element.Name).OrderBy(name => name));
        Assert.Equal(new[] {"App", "core"}, groups["src"].NestedElements.Select(element => element.Name).OrderBy(name => name));
        // Levels count outward from the innermost group: core is 1 and src is 2. GroupingDepth is
        // one more than that.
        Assert.Equal(1, groups["core"].Level);
        Assert.Equal(2, groups["src"].Level);
        Assert.Equal(3, view.GroupingDepth);
        Assert.Same(groups["src"], view.GetImmediateParent(groups["core"]));
      }
    }

    [Fact]
    public void WithNoGroupingTheViewHasNoGroups()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"src/App", "src/Core"}, "App->Core");
        var view = host.ArchitectureGraphManager.GetViewModel(Build(host),
          new GraphInputSettings(projects.Values.ToList<IProject>(), true, ArchitectureGroupings.None, false, false));

        // With no grouping, the folder src gives neither a group nor a node, so only the two
        // projects remain.
        Assert.Empty(view.GroupNodes);
        Assert.Equal(2, view.Nodes.Count);
      }
    }

    [Fact]
    public void TheProjectsInsideSolutionFoldersAreFoundForTheFolders()
    {
      using (var host = new DiagramHost("S"))
      {
        TestSolutions.Create(host, new[] {"src/core/Core", "src/App", "Tests"});
        // Solution folders appear among GetAllProjects, which is how src is found by name.
        var src = host.Solution.GetAllProjects().Single(project => project.Name == "src");

        var inside = host.Solution.GetAllProjectsInside(new IProjectModelElement[] {src});

        // The search is recursive: Core, which sits in src/core, is found along with App, and
        // Tests, outside src, is not.
        Assert.Equal(new[] {"App", "Core"}, inside.Select(project => project.Name).OrderBy(name => name));
      }
    }

    [Fact]
    public void AnUnresolvedReferenceAddsNoEdge()
    {
      using (var host = new DiagramHost("S"))
      {
        TestSolutions.Create(host, new[] {"App"}, "App->Missing");
        var graph = Build(host);

        // The reference to a name with no project is dropped, so App is a lone node.
        Assert.Single(graph.Nodes);
        Assert.Empty(graph.Edges);
      }
    }

    [Fact]
    public void TheLoaderReadsProjectsFoldersAndReferencesOfASolutionFile()
    {
      // A GUID in "N" format makes the folder name unique, so runs do not collide.
      var directory = Path.Combine(Path.GetTempPath(), "diagram-solution-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(directory, "App"));
      Directory.CreateDirectory(Path.Combine(directory, "Lib"));
      try
      {
        // The reference uses a path relative to App's folder, which the loader has to resolve to
        // Lib.csproj.
        File.WriteAllText(Path.Combine(directory, "App", "App.csproj"),
          "<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><ProjectReference Include=\"..\\Lib\\Lib.csproj\" /></ItemGroup></Project>");
        File.WriteAllText(Path.Combine(directory, "Lib", "Lib.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\" />");
        // Two projects and a folder entry are written. The NestedProjects section places Lib, by
        // its id, under the folder's id.
        File.WriteAllText(Path.Combine(directory, "S.sln"), string.Join("\n",
          "Microsoft Visual Studio Solution File, Format Version 12.00",
          "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{11111111-1111-1111-1111-111111111111}\"",
          "EndProject",
          "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{22222222-2222-2222-2222-222222222222}\"",
          "EndProject",
          "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"libraries\", \"libraries\", \"{33333333-3333-3333-3333-333333333333}\"",
          "EndProject",
          "Global",
          "\tGlobalSection(NestedProjects) = preSolution",
          "\t\t{22222222-2222-2222-2222-222222222222} = {33333333-3333-3333-3333-333333333333}",
          "\tEndGlobalSection",
          "EndGlobal"));

        using (var host = new DiagramHost("S"))
        {
          var projects = SolutionLoader.LoadSolutionFile(host.Solution, Path.Combine(directory, "S.sln"));
          // The count includes the solution folder entry along with the two projects.
          Assert.Equal(3, projects.Count);
          var lib = host.Solution.GetAllProjects().Single(project => project.Name == "Lib");
          Assert.Equal("libraries", lib.ParentFolder?.Name);
          Assert.Equal(ProjectKind.SOLUTION_FOLDER, lib.ParentFolder.GetProject().ProjectProperties.ProjectKind);

          // Scope is limited to projects from the user view.
          var view = View(host, Build(host), host.Solution.GetAllProjects().Where(project => project.IsProjectFromUserView()));
          Assert.Equal(DependencyType.PROJECT_DEPENDENCY, Edge(view, "App", "Lib").Type);
          // Lib is the only project in a folder, so exactly one group exists and it holds only
          // Lib.
          Assert.Equal(new[] {"Lib"}, view.GroupNodes.Single().NestedElements.Select(element => element.Name));
        }
      }
      finally
      {
        // Recursive delete in finally removes the temporary solution even when an assertion fails.
        Directory.Delete(directory, true);
      }
    }

    [Fact]
    public void AProjectFileThatCantBeReadHasNoReferences()
    {
      var file = Path.GetTempFileName();
      try
      {
        File.WriteAllText(file, "<Project><ItemGroup><ProjectReference Include=");
        // A truncated project file and a missing one both give an empty reference list, not an
        // exception.
        Assert.Empty(SolutionLoader.ReadProjectReferences(file));
        Assert.Empty(SolutionLoader.ReadProjectReferences(file + ".missing"));
      }
      finally
      {
        File.Delete(file);
      }
    }
  }
}
