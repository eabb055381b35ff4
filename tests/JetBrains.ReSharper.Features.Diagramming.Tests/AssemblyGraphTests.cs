/*
 * Tests AssemblyGraphBuilder on the assemblies found in the test output folder by
 * AssemblyModelBuilder.FromFolder. A node's name starts with the assembly name on its first line
 * and also contains the version. References that are not resolved are marked "(unresolved)" in the
 * target's name. An assembly whose file does not exist still becomes a node, with no edges.
 */
using System;
using System.IO;
using System.Linq;
using Diagramming;
using JetBrains.Application.Progress;
using JetBrains.Metadata.Utils;
using JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Assemblies;
using JetBrains.Util;
using Xunit;

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  /// <summary>The assembly dependency graph, read from the metadata of the assemblies the tests run with.</summary>
  public class AssemblyGraphTests
  {
    /// <summary>The folder the tests were built to (the code base: a test runner may run a copy of each assembly from a
    /// folder of its own).</summary>
    private static readonly string ourFolder = Path.GetDirectoryName(new Uri(typeof(AssemblyGraphTests).Assembly.CodeBase).LocalPath);

    /// <summary>
    /// Names span several lines. Trimming removes a trailing '\r' along with spaces, so only the
    /// assembly name is compared.
    /// </summary>
    private static string FirstLine(string name) => name.Split('\n')[0].Trim();

    [Fact]
    public void AnAssemblyDependsOnTheAssembliesItsManifestNames()
    {
      using (var host = new DiagramHost("Assemblies"))
      {
        var assemblies = AssemblyModelBuilder.FromFolder(host.Solution, ourFolder);
        var start = assemblies["JetBrains.ReSharper.Features.Diagramming"];

        // The graph starts from this one assembly, and a null progress indicator reports nothing.
        var graph = AssemblyGraphBuilder.Build(new[] {start}, NullProgressIndicator.Instance, new AssemblyToAssemblyReferencesResolveManager());

        var node = graph.Nodes.Single(n => FirstLine(n.Name) == "JetBrains.ReSharper.Features.Diagramming");
        var targets = node.Outcoming.Select(edge => edge.Target.Name).ToList();
        // An assembly from the same folder resolves, while the mscorlib reference is marked
        // unresolved in its name.
        Assert.Contains(targets, name => FirstLine(name) == "JetBrains.Platform.Diagramming" && !name.Contains("(unresolved)"));
        Assert.Contains(targets, name => FirstLine(name) == "mscorlib" && name.Contains("(unresolved)"));
        // The yWorks viewer is not the start assembly but has edges of its own, so the builder
        // follows references beyond the first level.
        Assert.Contains(graph.Nodes, n => FirstLine(n.Name) == "yWorks.yFilesWPF.Viewer" && n.Outcoming.Count > 0);
        // Distinct names equal the node count, so each assembly appears as one node even when
        // several assemblies reach it.
        Assert.Equal(graph.Nodes.Count, graph.Nodes.Select(n => n.Name).Distinct().Count());
        Assert.Contains(start.AssemblyName.Version.ToString(), node.Name);
      }
    }

    [Fact]
    public void AnAssemblyWithNoFileIsANodeWithoutEdges()
    {
      using (var host = new DiagramHost("Assemblies"))
      {
        // The path points to a Ghost.dll that is never written, so there is no metadata to read
        // references from.
        var ghost = new SolutionAssembly(host.Solution, new AssemblyNameInfo("Ghost", new Version(1, 2, 3, 4), null, null), Guid.NewGuid(),
          FileSystemPath.Parse(Path.Combine(ourFolder, "Ghost.dll")));

        var graph = AssemblyGraphBuilder.Build(new[] {ghost}, NullProgressIndicator.Instance, new AssemblyToAssemblyReferencesResolveManager());

        var node = graph.Nodes.Single();
        Assert.Equal("Ghost", FirstLine(node.Name));
        // With no file, the version shown comes from the AssemblyNameInfo.
        Assert.Contains("1.2.3.4", node.Name);
        Assert.Empty(graph.Edges);
      }
    }
  }
}
