/*
 * A checkable menu item that switches coupling analysis on an architecture diagram by flipping the
 * descriptor's CouplingCalculationEnabled flag. Update reads that flag to set the check mark and
 * the label, so the two steps share the descriptor as their only state.
 */
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Diagramming;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Diagramming.Actions;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Actions
{
    [Action("Turn On Code Metrics", Id = 2522, Icon = typeof(DiagrammingThemedIcons.MetricDisplay))]
    public class CouplingCalculationEnabledAction : ICheckableAction
    {
        public bool Update([NotNull] IDataContext context, [NotNull] CheckedActionPresentation presentation)
        {
            var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
            // With no architecture descriptor the item is disabled.
            if (descriptor != null)
            {
                // When the flag is true the label reads "Turn Coupling Analysis Off" and the item
                // is checked; when false it reads "Turn Coupling Analysis On", unchecked. This
                // text replaces the attribute's "Turn On Code Metrics".
                var name = (descriptor.CouplingCalculationEnabled) ? "Off" : "On";
                presentation.Checked = descriptor.CouplingCalculationEnabled;
                presentation.Text = string.Format("Turn Coupling Analysis {0}", name);
                return true;
            }
            return false;
        }

        public void Execute([NotNull] IDataContext context)
        {
            var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
            if (descriptor != null)
            {
                // Flips the flag; the new label and check state show up on the next Update.
                descriptor.CouplingCalculationEnabled = !descriptor.CouplingCalculationEnabled;
            }
        }
    }
}
