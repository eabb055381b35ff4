/*
 * Handles a node being dragged into a different group on a types diagram and turns it into a move
 * of the underlying project item into that folder. CanReparent decides which nodes may be dragged,
 * IsValidParent decides which groups may receive them, and Reparent runs after a drop. Reparent
 * first updates the graph through the base handler, then checks project state under a read lock
 * and queues the actual move through the helper.
 */
using System;
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Diagramming.Impl;
using JetBrains.Diagramming.Wrapper;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.Util.Logging;
using yWorks.Canvas.Drawing;
using yWorks.Canvas.Input;
using yWorks.GraphML;
using yWorks.yFiles.UI.Model;
using JetBrains.Util;
using JetBrains.Application.UI.Diagramming.API;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  internal class TypesDiagramReparentingHandler : MyReparentNodeHandler
  {
    private readonly MoveToFolderHelper myHelper;

    public TypesDiagramReparentingHandler(MoveToFolderHelper helper)
    {
      myHelper = helper;
    }

    public override void Reparent(IInputModeContext context, INode node, INode newParent)
    {
      // The base call runs before the tag assertions, so the diagram is already regrouped even if
      // the later checks stop the move.
      base.Reparent(context, node, newParent);
      var groupNode = newParent.Tag as IDiagramGroupNode;
      Assertion.AssertNotNull(groupNode, "projectFolderGroupNode");
      var diagramGraphNode = node.Tag as IDiagramGraphNode;
      Assertion.AssertNotNull(diagramGraphNode, "diagramGraphNode");
      Shell.Instance.Locks.ExecuteOrQueueReadLock("Reparent", () => {
        var oldProjectFolder = TypeDependenciesUtil.GetProjectItemFromNode(node);
        var projectFolder = TypeDependenciesUtil.GetProjectItemFromNode(newParent);
        // Nothing is moved if the item already sits in the target folder, if the target folder is
        // invalid, or if the dragged item is a whole project.
        if (oldProjectFolder.ParentFolder==projectFolder || !projectFolder.IsValid() || oldProjectFolder is IProject) return; 

        // The move is delayed by 100 ms and bound to the solution's lifetime, so it does not run
        // after the solution closes.
        Shell.Instance.Locks.QueueAt(myHelper.Solution.GetLifetime(), "update graph due to reparenting", TimeSpan.FromMilliseconds(100), () => {
          var data = new ReparentingDataClass(diagramGraphNode, groupNode);
          myHelper.DoMoveToFolderAndUpdate(data);
        });
      });
    }

    /// <summary>
    /// A parent is accepted only if the base check passes, the dragged node maps to a project item,
    /// and the target is a folder group with a valid folder.
    /// </summary>
    public override bool IsValidParent(IInputModeContext context, INode node, INode newParent)
    {
      if (!base.IsValidParent(context, node, newParent)) return false;

      var projectItem = TypeDependenciesUtil.GetProjectItemFromNode(node);
      if (projectItem == null) return false;

      var folderGroupNode = newParent.Tag as ProjectFolderGroupNode;
      if (folderGroupNode == null) return false;
      var projectFolder = folderGroupNode.ProjectFolder;
      return projectFolder != null && projectFolder.IsValid();
    }

    public override bool CanReparent(IInputModeContext context, INode node)
    {
      bool res = false;
      // Each branch assigns res as its last step, so a check that throws leaves res false,
      // provided CatchIgnore absorbs the exception.
      Logger.CatchIgnore(() => {
        if (node == null) {
          res = false;
          return;
        }

        var typeElementNode = node.Tag as ITypeElementNode;
        if (typeElementNode != null) {
          var sfile = typeElementNode.GetPsiSourceFile();
          res = (sfile != null && sfile.IsValid());
          return;
        }

        var projectFolderGroupNode = node.Tag as ProjectFolderGroupNode;
        if (projectFolderGroupNode!=null) {
          // Folder groups are draggable only when their folder is valid and is not a project
          // itself.
          res = projectFolderGroupNode.ProjectFolder != null && projectFolderGroupNode.ProjectFolder.IsValid() && !(projectFolderGroupNode.ProjectFolder is IProject);
          return;
        }

        res = false;
      });
      return res;
    }
  }
}
