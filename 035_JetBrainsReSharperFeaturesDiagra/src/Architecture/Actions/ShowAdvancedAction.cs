/*
 * Checkable "Show Diff" toggle for the architecture diagram's ShowDiff flag, whose check mark
 * mirrors that flag. Update hides the option when the diagram's persistent graph reports no diff,
 * and Execute simply inverts the flag on the descriptor from the data context.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("Show Diff", Id = 2525, Icon = typeof(DiagrammingThemedIcons.GraphDiff))]
  public class ShowAdvancedAction : ICheckableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.CheckedActionPresentation presentation)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph != null)
      {
        var persistentGraph = architectureGraph.ViewGraph.PersistentOwner as ArchitecturePersistentGraph;
        // Disabled only when the view graph belongs to an ArchitecturePersistentGraph whose
        // HasDiff is false. If the owner is not an ArchitecturePersistentGraph at all, the action
        // stays enabled.
        if(persistentGraph != null && !persistentGraph.HasDiff)
        {
          return false;
        }

        presentation.Checked = architectureGraph.ShowDiff;
        return true;
      }

      return false;
    }

    public void Execute(IDataContext context)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      // Execute inverts ShowDiff without repeating the HasDiff check made in Update.
      architectureGraph.ShowDiff = !architectureGraph.ShowDiff;
    }
  }
}
