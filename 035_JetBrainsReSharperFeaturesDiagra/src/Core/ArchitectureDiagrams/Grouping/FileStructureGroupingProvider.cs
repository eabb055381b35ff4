/*
 * Groups diagram elements by the file-system directory that contains them. The provider applies
 * only to the FileStructure grouping id and offers a single grouping. For each element, that
 * grouping finds or creates a folder group node in graph.CustomElements, keyed by the directory
 * path, so elements in the same directory share one group. Elements outside the solution
 * directory, or located directly in it, stay ungrouped.
 */
using JetBrains.Application;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using System.Collections.Generic;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.Util;
using System.Windows;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping
{
  [ShellFeaturePart]
  public class FileStructureGroupingProvider : IGraphGroupingProvider
  {
    public bool IsApplicable(GroupingId id)
    {
      return id == ArchitectureGroupings.FileStructure;
    }

    public ICollection<IGraphGrouping> GetGroupings()
    {
      return new[] { new FileStructureGrouping() };
    }
  }

  public class FileStructureGrouping : IGraphGrouping
  {
    /// <summary>
    /// Returns null when the node is not a solution holder, has no location, or its directory is
    /// empty or not strictly below the solution directory.
    /// </summary>
    public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
    {
      var solutionHolderNode = node as ISolutionHolderNode;
      if (solutionHolderNode == null)
        return null;

      var solution = solutionHolderNode.Solution;
      var nodeLocation = GetNodeLocation(node, solution);
      if (nodeLocation.IsNullOrEmpty())
        return null;

      // For a project file at S/src/App/App.csproj and a solution file at S/All.sln, the folder is
      // S/src/App. That folder is under S and not equal to it, so the node is grouped under
      // S/src/App.
      var folderPath = nodeLocation.Directory;
      if (folderPath.IsNullOrEmpty())
        return null;

      var solutionFolderPath = solution.SolutionFilePath.Directory;
      // An element whose directory is the solution directory itself gets no group.
      if (!FileSystemPathEx.IsPrefixOf(solutionFolderPath, folderPath) || solutionFolderPath.Equals(folderPath))
        return null;

      // Reuses the group already registered for this directory. A new group is added to
      // CustomElements so later calls for sibling nodes find it.
      var groupParent = graph.CustomElements.TryGetValue(folderPath) as IDiagramGroupNode;
      if (groupParent == null)
      {
        groupParent = new FileSystemFolderGroupNode(folderPath, solution);
        graph.CustomElements.Add(folderPath, groupParent);
      }

      groupParent.NestedElements.Add(node);
      return groupParent;
    }

    /// <summary>
    /// Project-model elements resolve to their IProjectItem location; folder group nodes use their
    /// own path; anything else yields null.
    /// </summary>
    private FileSystemPath GetNodeLocation(IDiagramGraphElement node, ISolution solution)
    {
      var projectModelGraphElement = node as IProjectModelGraphElement;
      if (projectModelGraphElement != null)
      {
        // An element that does not resolve to an IProjectItem falls through to the group-node
        // check.
        var projectItem = projectModelGraphElement.GetProjectModelElement(solution) as IProjectItem;
        if (projectItem != null)
          return projectItem.Location;
      }

      var fileSystemFolderGroupNode = node as FileSystemFolderGroupNode;
      if (fileSystemFolderGroupNode != null)
      {
        return fileSystemFolderGroupNode.FileSystemPath;
      }

      return null;
    }
  }
}
