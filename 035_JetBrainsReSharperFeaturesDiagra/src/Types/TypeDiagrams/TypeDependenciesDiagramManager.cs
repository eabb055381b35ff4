/*
 * Builds and refreshes type-dependency diagram graphs. The searcher engine first fills a
 * TypeElementsDependenciesStore. BuildGraph then makes a node for each displayed type and an edge
 * for each dependency between two displayed types. BuildDependencyDiagram runs the engine twice:
 * once over the source types, then over the narrower set of types that touch the given external
 * modules. UpdateGraph brings an existing graph in line with a fresh store: it adds missing nodes,
 * drops nodes no longer displayed and invalid edges, then adds the edges that are still absent.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.Application.Progress;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  [SolutionComponent]
  public class TypeDependenciesDiagramManager
  {
    [NotNull] readonly TypeDependenciesSearcher myEngine;
    [NotNull] readonly DeclaredElementNodesFactory myNodesFactory;


    public TypeDependenciesDiagramManager([NotNull] DeclaredElementNodesFactory nodesFactory, [NotNull] TypeDependenciesSearcher engine)
    {
      myNodesFactory = nodesFactory;
      myEngine = engine;
    }

    /// <summary>
    /// Walks each target node that has a type element and stored dependencies, and collects every
    /// valid dependency target whose containing project module equals one of externalModules.
    /// Duplicates are kept, so a type reached from two targets is listed twice.
    /// </summary>
    [NotNull]
    public List<ITypeElement> AddExternalModuleDependencies([NotNull] List<ITypeElementNode> targets, [NotNull] TypesDependenciesGraph graph, [NotNull] ICollection<IModule> externalModules)
    {
      var result = new List<ITypeElement>();
      foreach (var target in targets)
      {
        var typeElement = target.TypeElement;
        if (typeElement == null) continue;

        var typeDependencies = graph.Store.GetTypeDependencies(typeElement);
        if (typeDependencies == null) continue;
        
        foreach (var key in typeDependencies.TargetsToDependenciesMap.Keys)
        {
          if (!key.IsValid()) continue;

          var containingModule = key.Module.ContainingProjectModule;
          // The comparison uses the target module's ContainingProjectModule, so externalModules
          // must hold project modules for anything to match.
          if (externalModules.Any(externalModule => externalModule.Equals(containingModule)))
            result.Add(key);
        }
      }
      return result;
    }

    /// <summary>
    /// Build the dependency graph for a given type element.
    /// </summary>
    [NotNull]
    public TypesDependenciesGraph BuildTypesDiagramGraph([NotNull] ICollection<ITypeElement> targets, [NotNull] IProgressIndicator indicator)
    {
      var store = new TypeElementsDependenciesStore(targets);
      myEngine.Execute(store, targets, indicator);

      return BuildGraph(store);
    }

    public virtual void UpdateGraph([NotNull] TypeElementsDependenciesStore updatedStore, [NotNull] TypesDependenciesGraph graph, [NotNull] ICollection<ITypeElement> displayedElements)
    {
      // Holds one node per displayed element, in the same order; an invalid element that has no
      // node yet is skipped.
      var sourceNodes = new List<ITypeElementNode>();

      foreach (var typeElement in displayedElements)
      {
        var node = graph.GetTypeElementNode(typeElement);
        // A node is created only for a valid element that has none yet. It is created under a
        // compilation context taken from the element's source file, or under the universal context
        // when no single source file is found.
        if (node == null && typeElement.IsValid())
        {
          var sourceFile = typeElement.GetSingleOrDefaultSourceFile();
          using (CompilationContextCookie.GetOrCreate(sourceFile == null
            ? UniversalModuleReferenceContext.Instance
            : sourceFile.GetResolveContext()))
          {
            node = myNodesFactory.CreateAndAddNode(typeElement, graph, sourceFile);
          }
        }        
        if (node != null)
          sourceNodes.Add(node);
      }

      { 
        // Despite its name, this list holds nodes; they are collected first so the graph's node
        // collection is not changed while it is being enumerated.
        var edgesToRemove = new List<IDiagramGraphNode>();
        foreach (var node in graph.Nodes)
        {
          var typeElementNode = node as TypeElementNode;
          // Only type nodes whose element has left the displayed set are removed; other node kinds
          // and nodes with a null element stay.
          if (typeElementNode != null && typeElementNode.TypeElement != null && !displayedElements.Contains(typeElementNode.TypeElement))
            edgesToRemove.Add(typeElementNode);
        }
        foreach (var node in edgesToRemove)
        {
          graph.RemoveNode(node);
        }
      }

      { 
        // Invalid edges are removed before new ones are added, so the duplicate check below only
        // sees surviving edges.
        var edgesToRemove = new List<IDiagramGraphEdge>();
        foreach (var edge in graph.Edges)
        {
          if (!edge.IsValid)
            edgesToRemove.Add(edge);
        }

        foreach (var edge in edgesToRemove)
        {
          graph.RemoveEdge(edge);
        }

        foreach (var sourceNode in sourceNodes)
        {
          Assertion.AssertNotNull(sourceNode.TypeElement, "sourceNode.TypeElement != null");
          var typeDependencies = updatedStore.GetTypeDependencies(sourceNode.TypeElement);
          if (typeDependencies == null) continue;
          foreach (var typeElementDependency in typeDependencies.TargetsToDependenciesMap.Values)
          {
            // Skips a dependency already carried by an outgoing edge, so running the update twice
            // with the same store adds no duplicate edges.
            if (sourceNode.Outcoming.Any(graphEdge => DoesEdgeHasSpecificDependency(graphEdge, typeElementDependency)))
              continue;
            var targetTypeElement = typeElementDependency.TargetTypeElement;
            if (displayedElements.Contains(targetTypeElement))
            {
              // Expects the first loop to have produced a node for every displayed target.
              var targetGraphNode = graph.GetTypeElementNode(targetTypeElement);
              Assertion.AssertNotNull(targetGraphNode, "targetGraphNode");
              var edge = myNodesFactory.CreateTypesRelationEdge(sourceNode, targetGraphNode, typeElementDependency);
              if (edge != null)
                graph.AddEdge(edge);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true only for a type-relation edge whose dependency type is Inheritance; any other
    /// edge, including non-relation edges, yields false.
    /// </summary>
    internal static bool ShouldProcessEdge(IDiagramGraphEdge diagramGraphEdge)
    {
      var typeRelationEdge = diagramGraphEdge as ITypesRelationEdge;
      if (typeRelationEdge == null)
        return false;
      
      if (typeRelationEdge.Type == TypeElementDependencyType.Inheritance)
        return true;
      return false;

    }

    /// <summary>
    /// Asserts that the edge is the concrete TypesRelationEdge class, so any other edge kind among
    /// a node's outgoing edges fails the assertion rather than returning false.
    /// </summary>
    static bool DoesEdgeHasSpecificDependency(IDiagramGraphEdge graphEdge, TypeElementsDependency typeElementsDependency)
    {
      var typeRelationEdge = graphEdge as TypesRelationEdge;
      Assertion.AssertNotNull(typeRelationEdge, "typeRelationEdge");
      if (typeRelationEdge.Dependency != null && typeRelationEdge.Dependency.Equals(typeElementsDependency))
        return true;
      return false;
    }

    /// <summary>
    /// Nodes are created lazily, both for the displayed type being visited and for each displayed
    /// dependency target. An edge is added only when the factory returns one.
    /// </summary>
    [NotNull]
    TypesDependenciesGraph BuildGraph([NotNull] TypeElementsDependenciesStore store)
    {
      var graph = new TypesDependenciesGraph(store);

      foreach (var typeElement in store.DisplayTypeElements)
      {
        var sourceNode = graph.GetTypeElementNode(typeElement);
        if (sourceNode == null && typeElement.IsValid())
        {
          var sourceFile = typeElement.GetSingleOrDefaultSourceFile();
          sourceNode = myNodesFactory.CreateAndAddNode(typeElement, graph, sourceFile);
        }
        var typeDependencies = store.GetTypeDependencies(typeElement);
        if (typeDependencies != null)
        {
          foreach (var typeElementDependency in typeDependencies.TargetsToDependenciesMap.Values)
          {
            var targetTypeElement = typeElementDependency.TargetTypeElement;
            // Example: A depends on B and C, and the display set is {A, B}; only the A→B edge is
            // created, and C never gets a node.
            if (store.DisplayTypeElements.Contains(targetTypeElement))
            {
              var targetGraphNode = graph.GetTypeElementNode(targetTypeElement);
              if (targetGraphNode == null && targetTypeElement.IsValid())
              {
                // Creating the target node here means that when the outer loop later reaches this
                // type, GetTypeElementNode finds it instead of creating a second node.
                targetGraphNode = myNodesFactory.CreateAndAddNode(targetTypeElement, graph, targetTypeElement.GetSingleOrDefaultSourceFile());
              }
              var edge = myNodesFactory.CreateTypesRelationEdge(sourceNode, targetGraphNode, typeElementDependency);
              if (edge != null)
                graph.AddEdge(edge);
            }
          }
        }
      }
      return graph;
    }

    /// <summary>
    /// Build the dependency graph for a given type element.
    /// </summary>
    [NotNull]
    public TypesDependenciesGraph BuildDependencyDiagram(ICollection<ITypeElement> sourceTypeElements, ICollection<IModule> externalModules, [NotNull] IProgressIndicator indicator)
    {
      //we build the full graph because we may need access to elements that are connected to a target.
      var store = new TypeElementsDependenciesStore(sourceTypeElements);
      myEngine.Execute(store, sourceTypeElements, indicator);

      // The type-element comparer makes the same type count once even when it is reached from
      // several sources.
      var allElements = new JetHashSet<ITypeElement>(DeclaredElementEqualityComparer.TypeElementComparer);
      foreach (var typeElement in store.DisplayTypeElements)
      {
        var typeDependencies = store.GetTypeDependencies(typeElement);
        if (typeDependencies != null)
        {
          foreach (var key in typeDependencies.TargetsToDependenciesMap.Keys)
          {
            if (!key.IsValid()) continue;

            var containingModule = key.Module.ContainingProjectModule;
            // Both ends of a dependency that reaches an external module are kept; source types
            // with no such dependency drop out of the display set.
            if (externalModules.Any(externalModule => externalModule.Equals(containingModule)))
            {
              allElements.Add(key);
              allElements.Add(typeElement);
            }
          }
        }
      }
      // Example: sources {A, B}, where A depends on external X and B has no external dependency,
      // give a display set {A, X}; the second engine run then searches dependencies starting from
      // A and X.
      store.DisplayTypeElements = allElements;
      myEngine.Execute(store, allElements, indicator);

      //now build the graph using our target
      return BuildGraph(store);
    }
  }
}
