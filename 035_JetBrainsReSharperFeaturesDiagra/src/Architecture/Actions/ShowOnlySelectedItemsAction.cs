/*
 * Restricts the architecture diagram to the projects selected in the project model. Execute
 * collects the projects inside the selected elements and passes them to the toolbox descriptor's
 * CheckProjects. Update enables the action only when there is a solution, an architecture diagram
 * and at least one selected element that is itself an IProject.
 */
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("ShowOnlySelected", "Show Only Selected Modules", Id = 2547)]
  public class ShowOnlySelectedItemsAction : IExecutableAction 
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return false;

      var projectModelElements = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements == null) return false;

      // Selecting only non-project elements leaves the action disabled, even though Execute passes
      // all selected elements, not just the projects, to GetAllProjectsInside.
      return projectModelElements.Any(element => element is IProject);
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;

      var projectModelElements = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projectModelElements == null) return;

      // GetAllProjectsInside resolves the selected project model elements against the solution
      // into the project set handed to the toolbox.
      var projects = architectureGraph.GetAllProjectsInside(solution, projectModelElements);

      // The selection is applied through the diagram's ToolboxDescriptor rather than directly on
      // the graph, with true as the second argument to CheckProjects.
      architectureGraph.ToolboxDescriptor.CheckProjects(projects, true);
    }
  }
}
