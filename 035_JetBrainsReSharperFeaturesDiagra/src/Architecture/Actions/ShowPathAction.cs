/*
 * Shows the path behind a single selected ModulesPathEdge in the architecture diagram. Update and
 * Execute apply the same checks: a solution, an architecture diagram, exactly one selected
 * element, and that element being a ModulesPathEdge. Because Execute repeats them, it does nothing
 * if the selection no longer qualifies when it runs.
 */
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show Path", Id = 2553)]
  public class ShowPathAction : IExecutableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return false;

      var selectedItems = architectureGraph.ArchitectureYFilesWrapper.GetSelectedElements();
      // Exactly one element is required; with none or several selected, the action is disabled.
      if (selectedItems.Count != 1) return false;

      // Count is known to be 1 here, so SingleOrDefault returns that element; the cast yields null
      // for any other edge or node type.
      var selectedEdge = selectedItems.SingleOrDefault() as ModulesPathEdge;
      if (selectedEdge == null) return false;

      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      var selectedItems = architectureGraph.ArchitectureYFilesWrapper.GetSelectedElements();
      // The same single-selection check as in Update, applied again at execution time.
      if (selectedItems.Count != 1) return;

      var selectedEdge = selectedItems.SingleOrDefault() as ModulesPathEdge;
      if (selectedEdge == null) return;

      // The solution is only checked for presence; ShowPath receives just the edge.
      architectureGraph.ShowPath(selectedEdge);
    }
  }
}
