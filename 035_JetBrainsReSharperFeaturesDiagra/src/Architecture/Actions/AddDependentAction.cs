/*
 * Adds, to an open architecture diagram, the modules that depend on the selected projects. Update
 * enables the action only when the data context holds a solution, a diagram descriptor and at
 * least one selected IProject. Execute repeats those lookups and requires the descriptor to be an
 * ArchitectureGraphDescriptor. It then expands the raw selection through
 * ArchitectureGraphUtil.GetAllProjectsInside and hands the result to AddDependentSaveCurrent.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Add Dependent Modules", Id = 2562)]
  public class AddDependentAction : IExecutableAction
  {
    /// <summary>
    /// Returns false as soon as any context entry is missing; nextUpdate is never invoked.
    /// </summary>
    public bool Update([NotNull] IDataContext context, [NotNull] ActionPresentation presentation, [NotNull] DelegateUpdate nextUpdate)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;
      var diagram = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor);
      if (diagram == null)
        return false;
      var projects = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projects == null) 
        return false;
      // Non-project elements in the selection do not count, so a selection with no IProject
      // disables the action.
      var list = projects.OfType<IProject>().ToList();
      return list.Any();
    }


    public void Execute([NotNull] IDataContext context, [NotNull] DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;
      
      // Update accepts any non-null diagram descriptor, but only an ArchitectureGraphDescriptor
      // proceeds here; any other kind becomes null and the action returns without effect.
      var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (descriptor == null) return;

      var projects = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projects == null)
        return;
      // The unfiltered selection is passed, not the IProject list Update checked, so
      // GetAllProjectsInside decides how the other element kinds are treated.
      var list = ArchitectureGraphUtil.GetAllProjectsInside(descriptor, solution, projects);
      descriptor.AddDependentSaveCurrent(list);
      
    }
  }
}
