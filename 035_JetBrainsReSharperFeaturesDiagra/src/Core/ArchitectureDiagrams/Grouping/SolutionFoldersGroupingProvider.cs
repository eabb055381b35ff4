/*
 * Groups project-model diagram elements under their containing solution folder. The provider
 * applies only to the SolutionFolders id, and its members are virtual so a subclass can change
 * them. The grouping looks up the parent folder's group node through the graph's
 * TryGetGraphElement. For ArchitectureViewModelGraph, that lookup reads folder-keyed custom
 * elements. When no group is found, the grouping creates one and registers it under the folder.
 */
using JetBrains.Application;
using JetBrains.ProjectModel;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping
{
  [ShellFeaturePart]
  public class SolutionFoldersGroupingProvider : IGraphGroupingProvider
  {
    public virtual bool IsApplicable(GroupingId id)
    {
      return id == ArchitectureGroupings.SolutionFolders;
    }

    public virtual ICollection<IGraphGrouping> GetGroupings()
    {
      return new[] { new ContainingSolutionFolderGrouping() };
    }
  }

  public class ContainingSolutionFolderGrouping : IGraphGrouping
  {
    /// <summary>
    /// Returns null unless the graph is an IProjectModelGraph and the node is a bound project-model
    /// element that is also a solution holder.
    /// </summary>
    public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
    {
      var old = graph as IProjectModelGraph;
      if (old == null) return null;

      var projectElementNode = node as IProjectModelGraphElement;
      if (projectElementNode == null) return null;

      var solutionHolderNode = node as ISolutionHolderNode;
      if (solutionHolderNode == null) return null;

      var solution = solutionHolderNode.Solution;
      // An unbound element cannot be resolved to a project-model element, so it stays ungrouped.
      if (!projectElementNode.IsBinded) return null;

      // The resolved element must be an IProjectFolder; anything else fails the assertion instead
      // of returning null.
      var projectElement = projectElementNode.GetProjectModelElement(solution) as IProjectFolder;
      Assertion.AssertNotNull(projectElement, "projectElement");
      var containFolder = projectElement.ParentFolder;
      // An element with no parent folder is at the top level and gets no group.
      if (containFolder == null) return null;

      var parent = old.TryGetGraphElement(containFolder) as IDiagramGroupNode;
      if (parent == null)
      {
        parent = new SolutionFolderGroupNode(containFolder);
        graph.CustomElements.Add(containFolder, parent);
      }
      
      // The node is recorded as nested in the group and is also returned as its parent.
      parent.NestedElements.Add((IDiagramGraphElement)projectElementNode);

      return parent;
    }
  }
}
