/*
 * Builds a code model from the sample shop's compiled types, split into a ShopModel project for
 * the .Model namespace and a ShopServices project for everything else, which references ShopModel.
 * Against that model it checks type dependency graphs, inheritance graphs, namespace and folder
 * grouping, and project coupling. xUnit makes a new instance for each test, so every test gets a
 * fresh DiagramHost and code model, and Dispose releases the host. Graph maps runtime types to
 * their code-model elements through myBuilder and builds a dependency graph. Edges flattens its
 * relation edges into sorted "Source Type Target" strings, so assertions compare plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagramming;
using Diagramming.SampleShop.Documents;
using Diagramming.SampleShop.Model;
using Diagramming.SampleShop.Services;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.ReSharper.Psi;
using Xunit;

namespace JetBrains.ReSharper.Features.Diagramming.Tests
{
  /// <summary>The type diagrams, on the sample shop's compiled types read into the code model (model types in one
  /// project, services and documents in another).</summary>
  public class TypeDiagramTests : IDisposable
  {
    /// <summary>
    /// Created per test instance and disposed in Dispose.
    /// </summary>
    private readonly DiagramHost myHost = new DiagramHost("SampleShop");
    private readonly CodeModelBuilder myBuilder;
    /// <summary>
    /// Index 0 is ShopModel and index 1 is ShopServices. The title and reference assertions below
    /// depend on that order.
    /// </summary>
    private readonly IList<JetBrains.ProjectModel.Impl.ProjectImpl> myProjects;

    public TypeDiagramTests()
    {
      myBuilder = new CodeModelBuilder(myHost.Solution, myHost.PsiServices);
      // Only types whose namespace starts with Diagramming.SampleShop are kept. The ?. together
      // with == true skips types whose namespace is null instead of throwing.
      var types = typeof(OrderService).Assembly.GetTypes().Where(type => type.Namespace?.StartsWith("Diagramming.SampleShop", StringComparison.Ordinal) == true).ToList();
      // Model types go to ShopModel; services and documents go to ShopServices.
      myProjects = myBuilder.AddProjects(new[]
      {
        new KeyValuePair<string, IEnumerable<Type>>("ShopModel", types.Where(type => type.Namespace.EndsWith(".Model", StringComparison.Ordinal))),
        new KeyValuePair<string, IEnumerable<Type>>("ShopServices", types.Where(type => !type.Namespace.EndsWith(".Model", StringComparison.Ordinal)))
      });
      // ShopServices needs this reference for the coupling and external-module tests to find links
      // into ShopModel.
      myProjects[1].AddProjectReference("ShopModel");
    }

    public void Dispose() => myHost.Dispose();

    /// <summary>
    /// Looks up each type's code-model element in myBuilder and builds the graph without progress
    /// reporting.
    /// </summary>
    private TypesDependenciesGraph Graph(params Type[] types) =>
      myHost.TypesViewer.BuildTypesDependencies(types.Select(type => myBuilder[type]).ToList(), JetBrains.Application.Progress.NullProgressIndicator.Instance);

    /// <summary>
    /// Ordinal ordering keeps the sequence stable, so it can be compared with fixed arrays.
    /// </summary>
    private static IEnumerable<string> Edges(IDiagramGraph graph) =>
      graph.Edges.OfType<TypesRelationEdge>().Select(edge => edge.Source.Name + " " + edge.Type + " " + edge.Target.Name).OrderBy(text => text, StringComparer.Ordinal);

    [Fact]
    public void EachKindOfDependencyIsFound()
    {
      // Ten types are passed in, and all ten are expected to become type nodes.
      var graph = Graph(typeof(OrderService), typeof(IOrderRepository), typeof(InMemoryOrderRepository), typeof(Invoice), typeof(DocumentBase),
        typeof(Order), typeof(OrderLine), typeof(Product), typeof(Customer), typeof(AuditedAttribute));
      var edges = Edges(graph).ToList();

      // One pair of types can be joined by several kinds: OrderService to IOrderRepository is
      // expected as both Injection and Aggregation.
      Assert.Contains("OrderService Injection IOrderRepository", edges);
      Assert.Contains("OrderService Aggregation IOrderRepository", edges);
      Assert.Contains("OrderService ReturnType Invoice", edges);
      Assert.Contains("OrderService Usages Order", edges);
      Assert.Contains("OrderService Usages AuditedAttribute", edges);
      Assert.Contains("InMemoryOrderRepository Inheritance IOrderRepository", edges);
      Assert.Contains("Invoice Inheritance DocumentBase", edges);
      Assert.Contains("OrderLine Aggregation Product", edges);
      Assert.Contains("Order Injection Customer", edges);
      // Product depends on none of the types shown, so no edge starts from it.
      Assert.DoesNotContain(edges, edge => edge.StartsWith("Product ", StringComparison.Ordinal));
      Assert.Equal(10, graph.Nodes.OfType<ITypeElementNode>().Count());
    }

    [Fact]
    public void OnlyTheTypesShownAreJoined()
    {
      // Only the two types given are joined: OrderService to Invoice, once as ReturnType and once
      // as Usages. Links to other types are left out.
      var edges = Edges(Graph(typeof(OrderService), typeof(Invoice))).ToList();

      Assert.Equal(new[] {"OrderService ReturnType Invoice", "OrderService Usages Invoice"}, edges);
    }

    [Fact]
    public void RemovingATypeFromACopyOfTheGraphLeavesTheGraphsLookup()
    {
      var graph = Graph(typeof(OrderService), typeof(Invoice));
      // The copy's node is removed; the original must still find Invoice, so the clone can't share
      // its lookup with the graph.
      var copy = (TypesDependenciesGraph) graph.Clone();

      copy.RemoveNode(copy.GetTypeElementNode(myBuilder[typeof(Invoice)]));

      Assert.NotNull(graph.GetTypeElementNode(myBuilder[typeof(Invoice)]));
    }

    [Fact]
    public void UpdatingTheGraphLeavesOutAnInvalidTypeThatHasNoNode()
    {
      var graph = Graph(typeof(OrderService), typeof(Invoice));
      // Product is marked invalid and has no node in the graph, so UpdateGraph is expected to skip
      // it and leave the edges as they were.
      var product = myBuilder[typeof(Product)];
      ((PsiDeclaredElementBase) product).Valid = false;

      myHost.TypeDependenciesManager.UpdateGraph(graph.Store, graph, new[] {myBuilder[typeof(OrderService)], myBuilder[typeof(Invoice)], product});

      Assert.Equal(new[] {"OrderService ReturnType Invoice", "OrderService Usages Invoice"}, Edges(graph));
    }

    [Fact]
    public void ShowingTheTypesOfAProjectCollectsThemFromItsFiles()
    {
      // A project is given instead of types, so its types are gathered from its files, and the
      // title names the project.
      myHost.TypesViewer.ShowTypesDependencies(new IProjectModelElement[] {myProjects[0]}, null);

      Assert.Equal("Type Dependencies Diagram for ShopModel", myHost.TypesViewer.LastTitle);
      Assert.Equal(new[] {"Address", "Customer", "Order", "OrderLine", "Product"}, myHost.TypesViewer.LastGraph.Nodes.Select(node => node.Name).OrderBy(name => name, StringComparer.Ordinal));
    }

    [Fact]
    public void NothingIsShownForNoTypes()
    {
      // An empty type list is expected to produce no graph at all.
      myHost.TypesViewer.ShowTypesDependencies(new ITypeElement[0], null);

      Assert.Null(myHost.TypesViewer.LastGraph);
    }

    [Fact]
    public void TheLinksOfAProjectsTypesIntoAnotherModuleAreShownWithTheirSources()
    {
      // Links from ShopServices' types into the ShopModel module.
      myHost.TypesViewer.ShowDependenciesToExternalModules(new IProjectModelElement[] {myProjects[1]}, new IModule[] {myProjects[0]});
      var graph = myHost.TypesViewer.LastGraph;
      var edges = Edges(graph).ToList();

      Assert.Contains("OrderService Usages Order", edges);
      Assert.Contains("Invoice Injection Order", edges);
      Assert.Contains("DeliveryNote Injection Address", edges);
      // The types shown are those that link into the module and what they link to; the links among them are shown too.
      Assert.Contains("InMemoryOrderRepository Inheritance IOrderRepository", edges);
      // AuditedAttribute and DocumentBase neither link into ShopModel nor are linked to from it,
      // so they are left out.
      Assert.DoesNotContain(graph.Nodes, node => node.Name == "AuditedAttribute" || node.Name == "DocumentBase");
    }

    [Fact]
    public void TypesAreGroupedByNamespacesAndByProjectFolders()
    {
      var graph = Graph(typeof(OrderService), typeof(Invoice), typeof(Order), typeof(Product));

      // Types are grouped by namespace. OrderService's group isn't checked, only the Model and
      // Documents groups.
      myHost.GroupingManager.GroupGraph(graph, ArchitectureGroupings.Namespaces);
      var byNamespace = graph.GroupNodes.ToDictionary(group => group.Name, group => group.NestedElements.Select(element => element.Name).OrderBy(name => name).ToList());
      Assert.Equal(new[] {"Order", "Product"}, byNamespace["Diagramming.SampleShop.Model"]);
      Assert.Equal(new[] {"Invoice"}, byNamespace["Diagramming.SampleShop.Documents"]);

      // A fresh graph is needed, since the first one already carries namespace groups.
      var fresh = Graph(typeof(OrderService), typeof(Invoice), typeof(Order), typeof(Product));
      myHost.GroupingManager.GroupGraph(fresh, ArchitectureGroupings.ProjectStructure);
      var names = fresh.GroupNodes.Select(group => group.Name).ToList();
      Assert.Contains("ShopModel", names);
      Assert.Contains("ShopServices", names);
      // Project structure gives a group per project and one for the Documents folder.
      Assert.Contains("Documents", names);
    }

    [Fact]
    public void TheInheritanceGraphGoesUpToTheBasesAndDownToTheInheritors()
    {
      var manager = new TypeInheritanceDiagramManager(myHost.Solution, new DeclaredElementNodesFactory(myHost.Solution, new InversionOfControlService()));

      // From a base class the graph goes down to both of its inheritors.
      var down = manager.BuildTypeInheritanceGraph(myBuilder[typeof(DocumentBase)]);
      Assert.Equal(new[] {"DeliveryNote Inheritance DocumentBase", "Invoice Inheritance DocumentBase"}, Edges(down));

      // From a class the graph goes up to the interface it implements.
      var up = manager.BuildTypeInheritanceGraph(myBuilder[typeof(InMemoryOrderRepository)]);
      Assert.Equal(new[] {"InMemoryOrderRepository Inheritance IOrderRepository"}, Edges(up));
    }

    [Fact]
    public void ATypeReachedOnTwoInheritancePathsIsJoinedOnBoth()
    {
      // A diamond: Disc implements IRound and IFilled, and both extend IShape.
      myBuilder.AddProject("Shapes", new[] {typeof(IShape), typeof(IRound), typeof(IFilled), typeof(Disc)});
      var manager = new TypeInheritanceDiagramManager(myHost.Solution, new DeclaredElementNodesFactory(myHost.Solution, new InversionOfControlService()));

      // Going down from IShape reaches Disc through both interfaces, and an edge is expected on
      // each path.
      var down = Edges(manager.BuildTypeInheritanceGraph(myBuilder[typeof(IShape)])).ToList();
      Assert.Contains("Disc Inheritance IRound", down);
      Assert.Contains("Disc Inheritance IFilled", down);

      // Going up from Disc reaches IShape through both interfaces, with an edge from each.
      var up = Edges(manager.BuildTypeInheritanceGraph(myBuilder[typeof(Disc)])).ToList();
      Assert.Contains("IRound Inheritance IShape", up);
      Assert.Contains("IFilled Inheritance IShape", up);
    }

    [Fact]
    public void ACodeReferenceIntoAnotherProjectIsCountedAsCoupling()
    {
      var couplings = new List<JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics.ProjectReferencesCoupling>();
      var done = false;
      var helper = new JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics.CouplingHelper(myHost.Solution, myHost.Lifetime, myHost.Shell.Locks);
      // Each finished project's coupling is collected, and done records the last value of the Done
      // signal.
      helper.ProjectCalculationFinished.Advise(myHost.Lifetime, couplings.Add);
      helper.Done.Advise(myHost.Lifetime, value => done = value);

      // done is asserted right after this call, so the calculation is expected to finish before
      // CalculateCoupling returns.
      helper.CalculateCoupling(myProjects);

      Assert.True(done);
      var services = couplings.Single(coupling => coupling.Owner == myProjects[1]);
      // ShopServices uses ShopModel's types, so its weight toward ShopModel is positive, while
      // ShopModel references no other project.
      Assert.True(services.ReferencesWeight[myProjects[0]] > 0);
      var model = couplings.Single(coupling => coupling.Owner == myProjects[0]);
      Assert.Empty(model.ReferencesWeight);
    }
  }

  /// <summary>
  /// Declared at namespace level so the Shapes project can be built from them for the diamond
  /// inheritance test.
  /// </summary>
  public interface IShape {}
  public interface IRound : IShape {}
  public interface IFilled : IShape {}
  public class Disc : IRound, IFilled {}
}
