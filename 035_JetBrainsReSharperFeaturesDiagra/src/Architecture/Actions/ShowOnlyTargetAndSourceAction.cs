/*
 * Narrows the architecture diagram to the sources and targets of the selected edges. Update
 * enables it only when the diagram selection is non-empty and every selected item is an
 * IDiagramGraphEdge. Execute hands the work to ShowOnlySourcesAndTargetsOfSelectedEdges together
 * with the current solution.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show Only Target and Source", Id = 2558)]
  public class ShowOnlyTargetAndSourceAction : IExecutableAction 
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return false;

      var selectedItems = architectureGraph.ArchitectureYFilesWrapper.GetSelectedElements();
      if (selectedItems.IsEmpty()) return false;
        
      var edgeCount = 0;
      foreach (var item in selectedItems)
      {
        // Any selected node or other non-edge item disables the action, even when edges are
        // selected as well.
        if (!(item is IDiagramGraphEdge))
        {
          return false;
        }

        ++edgeCount;
      }
      // With two or more selected edges the description switches to the plural wording; with
      // exactly one it is left unchanged.
      if(edgeCount > 1) presentation.Description = "Show Only Sources And Targets";
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {

      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;
                
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;
      
      // Execute does not repeat the edge-only check from Update; the descriptor reads the
      // selection itself.
      architectureGraph.ShowOnlySourcesAndTargetsOfSelectedEdges(solution);
    }
  }
}
