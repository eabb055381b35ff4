/*
 * Menu action that expands everything in the architecture diagram currently in context. It fetches
 * that diagram's descriptor from the data context and calls ExpandAll on its
 * ArchitectureYFilesWrapper.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Expand Graph", Id = 2521, Icon = typeof (DiagrammingThemedIcons.ExpandGraph))]
  public class ExpandGraphAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Always enabled. Execute itself does nothing when no ArchitectureGraphDescriptor is in
      // context.
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;
      architectureGraph.ArchitectureYFilesWrapper.ExpandAll();
    }
  }
}
