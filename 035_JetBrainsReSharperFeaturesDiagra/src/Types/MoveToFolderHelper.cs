/*
 * Performs "Move to Folder" from the diagram when a node is dragged onto a project folder group
 * node. It picks a drag-drop executor from the solution's feature parts, and without one
 * reparenting is reported as not allowed. On a confirmed move it runs the executor under a write
 * lock with namespace adjustment enabled, locates the moved item inside the target folder,
 * collects its type elements, and adds them to the diagram together with the types that pointed at
 * the moved node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Extensibility;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.Wrapper;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.ReSharper.Feature.Services.Gestures;
using JetBrains.ReSharper.Features.Diagramming.Types.Actions;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// The executor and the solution are resolved once, at construction, and reused for every move.
  /// </summary>
  public class MoveToFolderHelper
  {
    private readonly TypeDependenciesDiagramDescriptor myTypeDependenciesDiagramDescriptor;
    private readonly SolutionFeaturePartsContainer myContainer;
    private readonly IShellLocks myLocks;
    private readonly IDragDropExecutor myExecutor;
    private readonly ISolution mySolution;

    public MoveToFolderHelper(TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor)
    {
      // The order of these steps matters: mySolution must be set before the Solution property is
      // used to get the container, and GetExecutor reads myContainer.
      myLocks = Shell.Instance.Locks;
      myTypeDependenciesDiagramDescriptor = typeDependenciesDiagramDescriptor;
      mySolution = typeDependenciesDiagramDescriptor.Solution;
      myContainer = Solution.GetComponent<SolutionFeaturePartsContainer>();
      myExecutor = GetExecutor();
    }

    public ISolution Solution
    {
      get { return mySolution; }
    }

    /// <summary>
    /// With no executors it returns null. With exactly one it returns that executor. With several
    /// it returns the one whose PresentableName is "MoveToFolder", or null if none has that name.
    /// </summary>
    private IDragDropExecutor GetExecutor()
    {
      var availableExecutors =
        myContainer.GetFeatureParts<IDragDropExecutor>(executor => true)
          .ToList()
          .FilterOverriddenComponents()
          .ToList();

      if (availableExecutors.Any())
      {
        return availableExecutors.HasMoreThan(1) ? availableExecutors.FirstOrDefault(executor => executor.PresentableName.Equals("MoveToFolder")) : availableExecutors.First();
      }
      return null;
    }

    /// <summary>
    /// DoMoveToFolderAndUpdate uses myExecutor directly, so callers check this method first.
    /// </summary>
    public bool ReparentingAllowed()
    {
      return myExecutor != null;
    }

    /// <summary>
    /// The new parent must be a ProjectFolderGroupNode. A moved type node maps to the project file
    /// of its single source file, and a moved folder group node maps to its project folder.
    /// </summary>
    internal void DoMoveToFolderAndUpdate(ReparentingDataClass reparentingDataClass)
    {
      var projectFolderGroupNode = reparentingDataClass.NewParentNode as ProjectFolderGroupNode;
      Assertion.AssertNotNull(projectFolderGroupNode, "projectFolderGroupNode");
      IProjectItem projectItemToMove = null;

      var typeElementNode = (reparentingDataClass.MovedNode as ITypeElementNode);
      if (typeElementNode != null)
      {
        var typeElement = typeElementNode.TypeElement;
        Assertion.AssertNotNull(typeElement, "typeElement != null");
        var singleOrDefaultSourceFile = typeElement.GetSingleOrDefaultSourceFile();
        Assertion.AssertNotNull(singleOrDefaultSourceFile, "singleOrDefaultSOurceFile");
        projectItemToMove = singleOrDefaultSourceFile.ToProjectFile();
      }
      var movedFolderGroupNode = reparentingDataClass.MovedNode as ProjectFolderGroupNode;
      if (movedFolderGroupNode != null)
      {
        projectItemToMove = movedFolderGroupNode.ProjectFolder;
      }

      Assertion.AssertNotNull(projectItemToMove, "project item to move");
      // Related types are gathered before the refactoring runs, while the moved node and its
      // incoming edges are still on the diagram.
      var typesToAdd = GetRelatedTypeElements(reparentingDataClass.MovedNode);

      var targetItem = projectFolderGroupNode.ProjectFolder;

      // Moving an item into the folder it already sits in is treated as an assertion failure.
      if (projectItemToMove.ParentFolder != null && projectItemToMove.ParentFolder.Equals(targetItem))
      {
        Assertion.Fail("Can't move to itself");
      }

      // If the user answers No, the method returns with nothing moved or changed on the diagram.
      if (!MessageBox.ShowYesNo(
          $"You are about to execute 'Move to Folder' refactoring.\n Selected Item: {projectItemToMove.Name}\n Target Folder: {targetItem.GetPresentableProjectPath()}",
          "Confirm Execution"))
      {
        return;
      }

      myLocks.ExecuteWithWriteLock(() =>
                                     {
                                       // Before executing refactoring store the name of the item which will be moved
                                       var nameToFindMoved = projectItemToMove.Location.Name;
                                       // Always update namespaces
                                       var executorParameters = myExecutor.Parameters;
                                       executorParameters["adjustNamespaces"] = true;
                                       myExecutor.Execute(projectItemToMove, targetItem, executorParameters);
                                       // The collector is passed null and is filled by the
                                       // movedItem.Accept call below.
                                       var elementsCollector = new TypeElementsCollector(null);
                                       // Find item we just have added cause it might be in other project or another folder
                                       var movedItem = FindMovedItem(targetItem, nameToFindMoved);
                                       // FindMovedItem only searches directly under targetItem,
                                       // matching the stored name without regard to case.
                                       Assertion.AssertNotNull(movedItem, "movedItem");
                                       // Need to collect TypeElements in case of Dll/Assemblies from other projects
                                       // cause they don't have a source
                                       movedItem.Accept(elementsCollector);

                                       var typesToAddToDiagram = elementsCollector.TypeElements;

                                       // The final list is the types found in the moved item plus
                                       // the sources of the edges that pointed into the moved
                                       // nodes, so those neighbours are re-added after the move as
                                       // well.
                                       typesToAddToDiagram.AddRange(typesToAdd);
                                       myTypeDependenciesDiagramDescriptor.AddTypeElements(typesToAddToDiagram);
                                       myTypeDependenciesDiagramDescriptor.ClearEmptyFoldersAndInvalidElements();
                                     });
    }

    /// <summary>
    /// For a moved type node, the result is the source types of its incoming edges. For a moved
    /// folder group, it is those sources for every type node nested anywhere in the group. For
    /// example, moving C with incoming edges from A and from a folder node F yields {A}, because
    /// non-type sources are dropped by OfType. The list may contain duplicates.
    /// </summary>
    private ICollection<ITypeElement> GetRelatedTypeElements(IDiagramGraphNode movedNode)
    {
      var nodesToAddingTypeElements = new List<ITypeElementNode>();
      var movedTypeNode = movedNode as ITypeElementNode;

      if (movedTypeNode != null)
      {
        nodesToAddingTypeElements.Add(movedTypeNode);
      }
      else
      {
        // if moved node is ProjectFolderGroup - add all items in the group
        var projectGroupNodeToMove = movedNode as ProjectFolderGroupNode;
        if (projectGroupNodeToMove != null)
        {
          var nestedTypeElementNodes = myTypeDependenciesDiagramDescriptor.
            YFilesWrapper.GetNestedItemsRecursive(projectGroupNodeToMove).OfType<ITypeElementNode>();
          nodesToAddingTypeElements.AddRange(nestedTypeElementNodes);
        }
      }

      // Get all nodes in the diagram pointing to TypeElements in the nodesToAdding list
      var relatedTypeElements = new List<ITypeElement>();
      foreach (var typeElementNode in nodesToAddingTypeElements)
      {
        var relatedNodes =
          typeElementNode.Incoming.Select(edge => edge.Source).OfType<ITypeElementNode>();

        relatedTypeElements.AddRange(relatedNodes.SelectNotNull(node => node.TypeElement));
      }
      return relatedTypeElements;
    }

    /// <summary>
    /// Returns null when no item with that name has targetItem as its parent folder.
    /// </summary>
    private static IProjectItem FindMovedItem(IProjectFolder targetItem, string name)
    {
      var projectVisitor = new FindSpecificNameProjectsVisitor(name, targetItem);
      targetItem.Accept(projectVisitor);

      var movedItem = projectVisitor.Result;
      return movedItem;
    }
  }
}
