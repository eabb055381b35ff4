/*
 * Builds an inheritance diagram around one type. After creating the target node, it walks
 * recursively up through base types and down through immediate inheritors. Each direction uses its
 * own cache, so a type reached by two paths in that walk gets one node and only an extra edge.
 * Every edge runs from the derived node to the base node. Types without a single source file are
 * neither added nor expanded, and the object class is left out of the upward walk.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  [SolutionComponent]
  public class TypeInheritanceDiagramManager
  {
    [NotNull] readonly ISolution mySolution;
    [NotNull] readonly DeclaredElementNodesFactory myNodesFactory;
    [NotNull] readonly IFinder myFinder;
    [NotNull] readonly IPsiServices myPsiServices;


    [NotNull]
    public static TypeInheritanceDiagramManager GetInstance([NotNull] ISolution solution)
    {
      return solution.GetComponent<TypeInheritanceDiagramManager>();
    }


    /// <summary>
    /// Searches go through the solution's async finder, with no progress reporting.
    /// </summary>
    public TypeInheritanceDiagramManager([NotNull] ISolution solution, [NotNull] DeclaredElementNodesFactory nodesFactory)
    {
      mySolution = solution;
      myNodesFactory = nodesFactory;
      myPsiServices = mySolution.GetPsiServices();
      myFinder = myPsiServices.AsyncFinder;
    }


    [NotNull]
    public TypeInheritanceGraph BuildTypeInheritanceGraph([NotNull] ITypeElement typeElement)
    {
      var graph = new TypeInheritanceGraph();
      var targetNode = myNodesFactory.CreateAndAddNode(typeElement, graph, typeElement.GetSingleOrDefaultSourceFile());
      Assertion.AssertNotNull(targetNode, "targetNode");

      graph.CurrentTarget = targetNode;

      MoveUp(graph, typeElement, targetNode);

      MoveDown(graph, typeElement, targetNode);

      return graph;
    }

    /// <summary>
    /// The cache starts empty for each downward walk, so it is not shared with the upward walk.
    /// </summary>
    void MoveDown(TypeInheritanceGraph graph, ITypeElement typeElement, ITypeElementNode targetNode)
    {
      var currentNode = targetNode;
      var cachedInheritors = new Dictionary<ITypeElement, ITypeElementNode>();
      ProcessInheritors(graph, currentNode, typeElement, cachedInheritors);
    }

    void ProcessInheritors([NotNull] TypeInheritanceGraph graph, [NotNull] ITypeElementNode currentNode, [NotNull] ITypeElement typeElement, [NotNull] Dictionary<ITypeElement, ITypeElementNode> cachedInheritors)
    {
      // The search domain spans the whole solution and is rebuilt on each recursive call.
      var searchDomain = myPsiServices.SearchDomainFactory.CreateSearchDomain(mySolution, true);
      var types = myFinder.FindImmediateInheritors(typeElement, searchDomain, NullProgressIndicator.Instance);
      foreach (var inheritor in types)
      {
        if (!inheritor.IsValid()) continue;

        // The lookup yields null for a type not yet visited in this walk.
        var node = cachedInheritors.TryGetValue(inheritor);
        if (node == null)
        {
          var sourceFile = inheritor.GetSingleOrDefaultSourceFile();
          // An inheritor with no single source file is skipped along with everything below it.
          if (sourceFile != null)
          {
            node = myNodesFactory.CreateAndAddNode(inheritor, graph, sourceFile);
            cachedInheritors[inheritor] = node;

            // The edge goes from the inheritor to the current node, matching the derived-to-base
            // direction used by the upward walk.
            var edge = myNodesFactory.CreateImmediateInheritanceEdge(node, currentNode);
            graph.AddEdge(edge);

            // Depth-first recursion. Example: C implements I1 and I2, both of which extend I0; C
            // is expanded under I1, and when reached again through I2 it only gains an edge to I2.
            ProcessInheritors(graph, node, inheritor, cachedInheritors);
          }
        }
        else
        {
          graph.AddEdge(myNodesFactory.CreateImmediateInheritanceEdge(node, currentNode));
        }
      }
    }

    void MoveUp(TypeInheritanceGraph graph, ITypeElement typeElement, ITypeElementNode targetNode)
    {
      var currentNode = targetNode;
      var cachedInheritors = new Dictionary<ITypeElement, ITypeElementNode>();
      ProcessBaseTypes(graph, currentNode, typeElement, cachedInheritors);
    }

    void ProcessBaseTypes(TypeInheritanceGraph graph, ITypeElementNode currentNode, ITypeElement typeElement, Dictionary<ITypeElement, ITypeElementNode> dictionay)
    {
      var baseTypes = myFinder.FindImmediateBaseElements(typeElement, NullProgressIndicator.Instance, true);
      foreach (var baseType in baseTypes)
      {
        var baseTypeElement = baseType as ITypeElement;
        Assertion.AssertNotNull(baseTypeElement, "baseTypeElement");

        // Skipping the object class keeps every class chain from ending in the same root node; an
        // invalid base type is dropped together with its own bases.
        if (!baseTypeElement.IsValid() || baseTypeElement.IsObjectClass()) continue;

        var node = dictionay.TryGetValue(baseTypeElement);
        if (node == null)
        {
          var sourceFile = baseTypeElement.GetSingleOrDefaultSourceFile();
          if (sourceFile != null)
          {
            node = myNodesFactory.CreateAndAddNode(baseTypeElement, graph, sourceFile);
            dictionay[baseTypeElement] = node;

            var edge = myNodesFactory.CreateImmediateInheritanceEdge(currentNode, node);
            graph.AddEdge(edge);

            ProcessBaseTypes(graph, node, baseTypeElement, dictionay);
          }
        }
        else
        {
          // A base type already reached in this walk gets only a new edge and is not expanded
          // again, which also stops repeated work in interface diamonds.
          graph.AddEdge(myNodesFactory.CreateImmediateInheritanceEdge(currentNode, node));
        }
      }
    }
  }
}
