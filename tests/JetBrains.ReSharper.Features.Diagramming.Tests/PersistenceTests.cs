/*
 * Checks that architecture graphs survive a write to XML and a read back, and that a snapshot read
 * from file, once bound to a changed solution, reports what appeared and what disappeared. Each
 * test makes a DiagramHost, fills its solution with TestSolutions.Create, builds a graph with
 * BuildFromSolution, and round-trips it through SaveAndRead or Read. A graph read from file starts
 * unbound, and the tests call BindToCurrentSolution before they read DiffToCurrentSolution,
 * element kinds or HasDiff. Malformed documents are expected to be refused with FormatException or
 * ArgumentException.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.Util;
using Xunit;

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  public class PersistenceTests
  {
    /// <summary>
    /// Writes the graph to a new temporary file, returns the file's text through text for string
    /// checks, then loads that file as an XmlDocument and reads a graph from it. The finally
    /// deletes the file even when writing or reading throws, so a failing test leaves no file
    /// behind.
    /// </summary>
    private static IArchitecturePersistentGraph SaveAndRead(DiagramHost host, IArchitecturePersistentGraph graph, out string text)
    {
      var file = Path.GetTempFileName();
      try
      {
        host.GraphPersistence.WriteToXml(FileSystemPath.Parse(file), graph);
        text = File.ReadAllText(file);
        var document = new XmlDocument();
        document.Load(file);
        return host.GraphPersistence.ReadGraphFromXml(document);
      }
      finally
      {
        File.Delete(file);
      }
    }

    /// <summary>
    /// Parses XML from a string, so the refusal tests can pass hand-written documents without
    /// touching the disk.
    /// </summary>
    private static IArchitecturePersistentGraph Read(DiagramHost host, string xml)
    {
      var document = new XmlDocument();
      document.LoadXml(xml);
      return host.GraphPersistence.ReadGraphFromXml(document);
    }

    [Fact]
    public void ASavedGraphReadsBackWithItsProjectsReferencesTypesWeightsAndPaths()
    {
      using (var host = new DiagramHost("S"))
      {
        // Three projects in a chain: App references Core, and Core references Util.
        TestSolutions.Create(host, new[] {"App", "Core", "Util"}, "App->Core", "Core->Util");
        var graph = host.ArchitectureGraphManager.BuildFromSolution(host.Solution);
        var reference = graph.Edges.OfType<IArchitectureModuleToModuleReference>().Single(edge => edge.Source.Name == "App");
        // A weight other than the built one, so reading back 7 shows that Weight is written to the
        // file.
        reference.Weight = 7;

        var read = SaveAndRead(host, graph, out var text);

        Assert.Contains("<ArchitectureGraph>", text);
        Assert.Equal(graph.Nodes.Select(node => node.Name).OrderBy(name => name), read.Nodes.Select(node => node.Name).OrderBy(name => name));
        // Identifiers are compared as sorted sequences, so the order of nodes in the file doesn't
        // matter.
        Assert.Equal(
          graph.Nodes.OfType<IProjectModelNode>().Select(node => node.SolutionIdentifier).OrderBy(id => id),
          read.Nodes.OfType<IProjectModelNode>().Select(node => node.SolutionIdentifier).OrderBy(id => id));
        var readReference = read.Edges.OfType<IArchitectureModuleToModuleReference>().Single(edge => edge.Source.Name == "App");
        Assert.Equal("Core", readReference.Target.Name);
        Assert.Equal(7, readReference.Weight);
        Assert.Equal(DependencyType.PROJECT_DEPENDENCY, readReference.Type);
        Assert.Equal(reference.SolutionIdentifier, readReference.SolutionIdentifier);
        // Exactly one path edge is expected, from App to Util at the ends of the chain, though no
        // direct App to Util reference exists.
        var path = read.Edges.OfType<ModulesPathEdge>().Single();
        Assert.Equal("App", path.Source.Name);
        Assert.Equal("Util", path.Target.Name);
        // A graph read from file is not yet bound to any solution.
        Assert.False(read.IsBinded);
      }
    }

    [Fact]
    public void BindingASnapshotToAChangedSolutionTellsWhatIsNewAndWhatIsGone()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"App", "Core", "Util"}, "App->Core", "Core->Util");
        // The snapshot is taken before the solution changes below.
        var read = SaveAndRead(host, host.ArchitectureGraphManager.BuildFromSolution(host.Solution), out _);

        // Changes to the solution after the snapshot: Util is removed, Tool is added with a
        // reference to App, and App loses its reference.
        host.Solution.RemoveProject(projects["Util"]);
        var tool = host.Solution.AddProject(new ProjectImpl(host.Solution, "Tool", FileSystemPath.Parse("/solution/Tool/Tool.csproj")));
        tool.AddProjectReference("App");
        // Single holds because App's only module reference is the one to Core.
        var removedReference = projects["App"].GetAllModuleReferences().Single();
        projects["App"].RemoveReference(removedReference);

        read.BindToCurrentSolution(host.Solution);
        var diff = read.DiffToCurrentSolution;

        Assert.True(read.IsBinded);
        // Describe shows nodes by name and edges as "Source->Target"; Tool and its reference are
        // the only new elements.
        Assert.Equal(new[] {"Tool", "Tool->App"}, diff.NewElements.Select(Describe).OrderBy(name => name));
        // Only Util and the App->Core reference are expected as removed; the Core->Util edge is
        // not listed on its own.
        Assert.Equal(new[] {"App->Core", "Util"}, diff.ElementsToRemove.Select(Describe).OrderBy(name => name));
        var util = read.Nodes.OfType<IProjectModelNode>().Single(node => node.Name == "Util");
        // The removed project stays in the read graph, marked REMOVED and invalid.
        Assert.Equal(ElementKind.REMOVED, util.Kind);
        Assert.False(util.IsValid);
        // A new element stays NEW, the others found in the solution are ALIVE.
        Assert.Equal(ElementKind.NEW, read.Nodes.OfType<IProjectModelNode>().Single(node => node.Name == "Tool").Kind);
        Assert.Equal(ElementKind.ALIVE, read.Nodes.OfType<IProjectModelNode>().Single(node => node.Name == "App").Kind);
        Assert.True(read.HasDiff);
        // Binding resolves the node back to the very project object in the current solution.
        Assert.Same(projects["App"], read.Nodes.OfType<IProjectModelNode>().Single(node => node.Name == "App").GetProjectModelElement(host.Solution));
      }
    }

    [Fact]
    public void AViewThatShowsTheDifferenceKeepsTheRemovedProjects()
    {
      using (var host = new DiagramHost("S"))
      {
        var projects = TestSolutions.Create(host, new[] {"App", "Core"}, "App->Core");
        // Core is removed after the snapshot is saved, so it exists only in the snapshot.
        var read = SaveAndRead(host, host.ArchitectureGraphManager.BuildFromSolution(host.Solution), out _);
        host.Solution.RemoveProject(projects["Core"]);
        read.BindToCurrentSolution(host.Solution);

        // The view starts from App alone, yet Core is still expected in it because the snapshot
        // holds it.
        var view = host.ArchitectureGraphManager.GetViewModel(read,
          new GraphInputSettings(new[] {projects["App"]}, true, ArchitectureGroupings.None, true, false));

        Assert.Equal(new[] {"App", "Core"}, view.Nodes.Select(node => node.Name).OrderBy(name => name));
      }
    }

    [Fact]
    public void AnUnchangedSolutionHasNoDifference()
    {
      using (var host = new DiagramHost("S"))
      {
        TestSolutions.Create(host, new[] {"App", "Core"}, "App->Core");
        var read = SaveAndRead(host, host.ArchitectureGraphManager.BuildFromSolution(host.Solution), out _);
        // Bound to the same solution it was built from, the snapshot should show no difference.
        read.BindToCurrentSolution(host.Solution);

        Assert.True(read.DiffToCurrentSolution.IsEmpty());
      }
    }

    /// <summary>
    /// Each case pairs a bad document with text expected in the error message: a wrong root
    /// element, a node with no Id, an edge whose Target id is never defined, and a path whose
    /// Source id is never defined.
    /// </summary>
    [Theory]
    [InlineData("<Graph />", "root element")]
    [InlineData("<ArchitectureGraph><Node Name='A' /></ArchitectureGraph>", "no Id attribute")]
    [InlineData("<ArchitectureGraph><Node Id='a' Name='A' /><Edge Id='e' Source='a' Target='b' Type='PROJECT_DEPENDENCY' Weight='0' /></ArchitectureGraph>", "Target of an Edge")]
    [InlineData("<ArchitectureGraph><Node Id='a' Name='A' /><Path Source='x' Target='a' /></ArchitectureGraph>", "Source of an Path")]
    public void AFileThatIsNoArchitectureGraphIsRefused(string xml, string message)
    {
      using (var host = new DiagramHost("S"))
      {
        var error = Assert.Throws<FormatException>(() => Read(host, xml));
        Assert.Contains(message, error.Message);
      }
    }

    [Fact]
    public void AnUnknownReferenceTypeOrWeightIsRefused()
    {
      using (var host = new DiagramHost("S"))
      {
        // An unknown Type name may raise any ArgumentException subtype; a weight that isn't a
        // number must raise FormatException. Source and Target both point at the defined node 'a',
        // so only the named attribute is at fault.
        Assert.ThrowsAny<ArgumentException>(() => Read(host,
          "<ArchitectureGraph><Node Id='a' Name='A' /><Edge Id='e' Source='a' Target='a' Type='SOMETHING' Weight='0' /></ArchitectureGraph>"));
        Assert.Throws<FormatException>(() => Read(host,
          "<ArchitectureGraph><Node Id='a' Name='A' /><Edge Id='e' Source='a' Target='a' Type='PROJECT_DEPENDENCY' Weight='x' /></ArchitectureGraph>"));
      }
    }

    /// <summary>
    /// Nodes are shown by name and edges as "Source-&gt;Target", so diffs can be compared as sorted
    /// strings.
    /// </summary>
    private static string Describe(IDiagramGraphElement element) =>
      element is IDiagramGraphEdge edge ? edge.Source.Name + "->" + edge.Target.Name : element.Name;
  }
}
