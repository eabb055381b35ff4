/*
 * Checkable toggle for the architecture diagram's ShowPossiblePaths flag. It is offered only when
 * a solution is open and the view graph reports HasAnyPath.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show Possible Paths", Id=2557, Icon = typeof(DiagrammingThemedIcons.PossiblePaths))]
  public class ShowPossiblePathsAction : ICheckableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.CheckedActionPresentation presentation)
    {
      var solution = context.GetData(JetBrains.ProjectModel.DataContext.ProjectModelDataConstants.SOLUTION);
      if (solution == null) return false;

      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return false;

      var hasAnyPath = architectureGraph.ViewGraph.HasAnyPath;
      // With no path in the view graph the item is disabled, so the flag cannot be switched from
      // the menu.
      if (!hasAnyPath) return false;

      // The check mark mirrors the current flag value.
      presentation.Checked = architectureGraph.ShowPossiblePaths;

      return true;
    }

    public void Execute(IDataContext context)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      // Execute skips the solution and HasAnyPath checks and simply inverts the flag.
      architectureGraph.ShowPossiblePaths = !architectureGraph.ShowPossiblePaths;
    }
  }
}
