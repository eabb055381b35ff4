/*
 * Adds, to an open architecture diagram, the modules that the selected projects reference. It
 * mirrors the dependent-modules action and differs only in the final descriptor call. Update
 * requires a solution, a diagram descriptor and at least one selected IProject. Execute needs the
 * descriptor to be an ArchitectureGraphDescriptor, widens the selection with GetAllProjectsInside
 * and passes the list to AddReferencedSaveCurrent.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.ProjectModel;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.ProjectModel.DataContext;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Add Referenced Modules", Id = 2561)]
  public class AddReferencedAction : IExecutableAction
  {
    /// <summary>
    /// Enablement rests solely on the context lookups; each missing entry yields false, and
    /// nextUpdate is not called.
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
      // A selection made only of non-project elements leaves this list empty and so disables the
      // action.
      var list = projects.OfType<IProject>().ToList();
      return list.Any();
    }


    public void Execute([NotNull] IDataContext context, [NotNull] DelegateExecute nextExecute)
    {
      var solution = context.GetData(ProjectModelDataConstants.SOLUTION);
      if (solution == null) return;
      
      // Any descriptor that is not an ArchitectureGraphDescriptor turns into null, and Execute
      // stops even though Update enabled the action.
      var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (descriptor == null) return;

      var projects = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
      if (projects == null)
        return;
      // GetAllProjectsInside receives the full selection together with the descriptor and
      // solution, so it is that method that resolves the selection into projects.
      var list = ArchitectureGraphUtil.GetAllProjectsInside(descriptor, solution, projects);
      descriptor.AddReferencedSaveCurrent(list);
    }
  }
}
