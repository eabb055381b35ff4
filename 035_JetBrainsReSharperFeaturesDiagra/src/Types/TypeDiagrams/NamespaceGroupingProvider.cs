/*
 * Groups diagram elements by namespace when the Namespaces grouping id is selected. For each
 * element, GetParentNode finds the enclosing namespace and skips namespaces that contain no
 * diagram types. It then reuses or creates the NamespaceGroupNode stored in the graph's custom
 * elements for that namespace and adds the element to the group. Because a group node's own
 * enclosing namespace is resolved the same way, groups nest into a tree.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  [ShellFeaturePart]
  public class NamespaceGroupingProvider : IGraphGroupingProvider
  {
    public bool IsApplicable(GroupingId id)
    {
      return id == ArchitectureGroupings.Namespaces;
    }

    public ICollection<IGraphGrouping> GetGroupings()
    {
      return new IGraphGrouping[] { new NamespaceGrouping() };
    }

    private class NamespaceGrouping : IGraphGrouping
    {
      /// <summary>
      /// Built on the first GetParentNode call and then kept for this grouping instance, so nodes
      /// added to the graph later do not change it.
      /// </summary>
      private JetHashSet<INamespace> myNamespacesWithTypeElements;

      public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
      {
        if (myNamespacesWithTypeElements == null)
          FillNamespacesWithTypeElements(graph);

        // For a type node this is the type's namespace. For a namespace group it is the enclosing
        // namespace, which is how one group gets nested inside another.
        var containingNamespace = GetNodeContainingNamespace(node);
        if (containingNamespace != null)
        {
          var groupNamespace = TrimIntermediateNamspaces(containingNamespace);
          if (groupNamespace == null)
            return null;

          // Looking groups up by namespace lets every element of the same namespace share one
          // group. A stored group that is no longer among the graph's group nodes is added to the
          // graph again.
          var namespaceGroupNode =
            graph.CustomElements.TryGetValue(groupNamespace) as
            IDiagramGroupNode;

          if (namespaceGroupNode == null)
          {
            namespaceGroupNode = new NamespaceGroupNode(groupNamespace, graph);
            graph.CustomElements.Add(groupNamespace,
              namespaceGroupNode);
            graph.AddElement(namespaceGroupNode);
          }

          else if (!graph.GroupNodes.Contains(namespaceGroupNode))
            graph.AddElement(namespaceGroupNode);

          namespaceGroupNode.NestedElements.Add(node);

          return namespaceGroupNode;
        }

        return null;
      }

      /// <summary>
      /// Walks outward to the first namespace that holds diagram types, or stops at a namespace
      /// directly under the root. Example: types exist only in A.B.C. A group for A.B.C starts at
      /// A.B, which holds no types. It moves to A, whose container is the root, so it returns A and
      /// A.B is skipped. The result is null if the walk passes the root without a match.
      /// </summary>
      private INamespace TrimIntermediateNamspaces(INamespace ns)
      {
        var currentNamespace = ns;
        while (currentNamespace != null)
        {
          if (myNamespacesWithTypeElements.Contains(currentNamespace))
            return currentNamespace;

          var containingNamespace = currentNamespace.GetContainingNamespace();
          if (containingNamespace != null && containingNamespace.IsRootNamespace)
            return currentNamespace;

          currentNamespace = containingNamespace;
        }

        return null;
      }

      private void FillNamespacesWithTypeElements(IDiagramGraph graph)
      {
        // The declared-element comparer makes namespaces match as declared elements rather than by
        // reference.
        myNamespacesWithTypeElements = new JetHashSet<INamespace>(DeclaredElementEqualityComparer.ElementComparer);
        foreach (var node in graph.Nodes)
        {
          var typeElementNode = node as ITypeElementNode;
          if (typeElementNode != null)
          {
            var containingNamespace = GetNodeContainingNamespace(typeElementNode);
            if (containingNamespace != null)
              myNamespacesWithTypeElements.Add(containingNamespace);
          }
        }
      }

      [CanBeNull]
      private INamespace GetNodeContainingNamespace(IDiagramGraphElement node)
      {
        var typeElementNode = node as ITypeElementNode;
        if (typeElementNode != null)
        {
          var typeElement = typeElementNode.TypeElement;
          return typeElement?.GetContainingNamespace();
        }

        var namespaceGroupNode = node as NamespaceGroupNode;
        if (namespaceGroupNode != null)
        {
          return namespaceGroupNode.Namespace.GetContainingNamespace();
        }

        return null;
      }
    }
  }
}
