/*
 * Checkable toggle for the architecture diagram's IncludeTransitive flag. Update reflects the flag
 * in the menu text and check mark, and Execute flips it on the descriptor taken from the data
 * context.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
  [Action("HideTransitiveClosure", "Hide Transitive Closure", Id = 2523, Icon = typeof(DiagrammingThemedIcons.TransitiveEdges))]
  public class HideTransitiveClosure : ICheckableAction
  {
    public bool Update(IDataContext context, JetBrains.Application.UI.Actions.CheckedActionPresentation presentation)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return false;
      // Text and check state are the inverse of the flag. With IncludeTransitive true the item
      // reads "Hide Transitive References" and is unchecked; with false it reads "Show Transitive
      // References" and is checked.
      var text = architectureGraph.IncludeTransitive ? "Hide" : "Show";
      presentation.Checked = !architectureGraph.IncludeTransitive;
      presentation.Text = string.Format("{0} Transitive References", text);
      return true;
    }

    public void Execute(IDataContext context)
    {
      var architectureGraph = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (architectureGraph == null) return;

      // Flipping the flag is the whole effect here; the next Update call reads the new value to
      // relabel the item.
      architectureGraph.IncludeTransitive = !architectureGraph.IncludeTransitive;
    }
  }
}
