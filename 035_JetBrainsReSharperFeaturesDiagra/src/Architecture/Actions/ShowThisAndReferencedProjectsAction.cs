/*
 * Context-menu action on the architecture diagram that asks the diagram's descriptor to show the
 * selected projects together with the projects they reference. Update and Execute read the same
 * three data-context values: the solution, the architecture diagram descriptor and the selected
 * project-model elements. Both stop early when any of these is missing. Update also sets the menu
 * caption from how many selected items are projects, and enables the action only when at least one
 * is.
 */
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show This And Referenced", Id = 2550)]
  public class ShowThisAndReferencedProjectsAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);

      if (solution == null) return false;

      // The descriptor must be an ArchitectureGraphDescriptor; any other diagram kind leaves the
      // action unavailable.
      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (diagramDescriptor == null) return false;

      var allSelectedItems = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS)?.ToList();
      if (allSelectedItems == null) return false;

      var projectsToShow = allSelectedItems.OfType<IProject>().ToList();

      // With two or more selected projects the caption becomes plural; with zero it is left
      // unchanged and Update returns false.
      if (projectsToShow.Count > 1) presentation.Text = "Show These And Referenced";
      if (projectsToShow.Count == 1) presentation.Text = "Show This And Referenced";

      return projectsToShow.Any();
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);

      if (solution == null) return;

      var diagramDescriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (diagramDescriptor == null) return;

      var allSelectedItems = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS)?.ToList();
      if (allSelectedItems == null) return;

      // Execute hands every selected element, not only the IProject ones Update counted, to the
      // utility that works out which projects to show.
      var projectsToShow = ArchitectureGraphUtil.GetAllProjectsInside(diagramDescriptor, solution, allSelectedItems);

      diagramDescriptor.CheckTheseAndReferenced(projectsToShow);

    }

  }
}
