/*
 * Dependency graph between type elements that keeps group nodes apart from ordinary nodes and maps
 * each type element to its diagram node for lookup. AddNode and RemoveNode keep the group set, the
 * base graph and the type-to-node map in step. RemoveNode also removes the node's edges and takes
 * the node out of its parent group. Clone builds a copy that skips declared-element nodes whose
 * PSI is no longer valid.
 */
using System.Collections.Generic;

using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Psi;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Util;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph
{
  public class TypesDependenciesGraph : DiagramGraphBase
  {
    private readonly TypeElementsDependenciesStore myStore;

    private readonly JetHashSet<IDiagramGroupNode> myGroupNodes =
      new JetHashSet<IDiagramGroupNode>();

    /// <summary>
    /// Not readonly because Clone replaces the copy's map with a snapshot of this one.
    /// </summary>
    private Dictionary<ITypeElement, ITypeElementNode> myBindingMap =
      new Dictionary<ITypeElement, ITypeElementNode>();

    public TypesDependenciesGraph(TypeElementsDependenciesStore store)
    {
      myStore = store;
    }

    public TypeElementsDependenciesStore Store
    {
      get { return myStore; }
    }

    [CanBeNull]
    public ITypeElementNode GetTypeElementNode(ITypeElement targetTypeElement)
    {
      // Returns null when no node is mapped for the type element.
      return myBindingMap.TryGetValue(targetTypeElement);
    }

    public int MaxLevel { get; set; }

    public override IEnumerable<IDiagramGroupNode> GroupNodes
    {
      get { return myGroupNodes; }
    }

    public override void AddNode(IDiagramGraphNode node)
    {
      var groupNode = node as IDiagramGroupNode;

      // Group nodes are kept only in myGroupNodes and are not passed to the base graph, so they
      // are reached through GroupNodes rather than as ordinary nodes.
      if (groupNode != null)
      {
        myGroupNodes.Add(groupNode);
        return;
      }

      base.AddNode(node);
      var typeElementNode = node as ITypeElementNode;
      if (typeElementNode == null)
        return;

      ITypeElement typeElement = typeElementNode.TypeElement;
      Assertion.AssertNotNull(typeElement, "typeElement != null");
      // Dictionary.Add throws if the type element is already mapped, so each type element can have
      // only one node in this graph.
      myBindingMap.Add(typeElement, typeElementNode);
    }

    public override bool RemoveNode(IDiagramGraphNode node)
    {
      var result = base.RemoveNode(node);

      foreach (var edge in node.Incoming)
        RemoveEdge(edge);

      foreach (var edge in node.Outcoming)
        RemoveEdge(edge);

      var groupNode = node as IDiagramGroupNode;
      if (groupNode != null)
        myGroupNodes.Remove(groupNode);

      var typeElementNode = node as ITypeElementNode;

      if (typeElementNode != null)
      {
        var clrTypeElement = typeElementNode.TypeElement;
        if (clrTypeElement != null)
          myBindingMap.Remove(clrTypeElement);
      }

      // Takes the node out of its parent group's nested set, so the group no longer lists it.
      var parent = GetImmediateParent(node);
      parent?.NestedElements.Remove(node);

      return result;
    }

    public override IDiagramGraph Clone()
    {
      var graphCopy = new TypesDependenciesGraph(myStore);
      foreach (var element in GraphUtils.Elements(this))
      {
        var declaredElementNode = element as IDeclaredElementNode;
        // Elements that are not declared-element nodes are always passed to AddElement.
        // Declared-element nodes are passed only while their PSI is valid.
        if ((declaredElementNode == null) || declaredElementNode.IsPsiValid())
        {
          graphCopy.AddElement(element);
        }
      }

      graphCopy.CustomElements.Clear();
      foreach (var pair in CustomElements)
        graphCopy.CustomElements.Add(pair.Key, pair.Value);

      graphCopy.GroupingDepth = GroupingDepth;

      graphCopy.HierarchyMap.AddRange(HierarchyMap);

      graphCopy.MaxLevel = MaxLevel;

      // The binding map is copied, not shared. Adding or removing type nodes in one graph does
      // not change the other's map.
      graphCopy.myBindingMap = new Dictionary<ITypeElement, ITypeElementNode>(myBindingMap);

      return graphCopy;
    }

    internal void CleanInvalid()
    {
      // Invalid keys are collected first and removed afterwards, because changing a Dictionary
      // while enumerating it throws.
      LocalList<ITypeElement> elementsToDelete = new LocalList<ITypeElement>();

      foreach (var pair in myBindingMap)
      {
        if (!pair.Key.IsValid())
          elementsToDelete.Add(pair.Key);
      }

      foreach (ITypeElement typeElement in elementsToDelete)
        myBindingMap.Remove(typeElement);
    }
  }
}
