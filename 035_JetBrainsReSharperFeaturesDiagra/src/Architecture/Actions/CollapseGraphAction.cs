/*
 * Collapses every node of an architecture diagram through the descriptor's
 * ArchitectureYFilesWrapper. The action is always shown as enabled, and only Execute checks
 * whether the current diagram is an architecture one.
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
  [Action("Collapse Graph", Id = 2520, Icon = typeof(DiagrammingThemedIcons.CollapseGraph))]
  public class CollapseGraphAction : IExecutableAction
  {
    /// <summary>
    /// Unconditionally true, so the action appears enabled even when no architecture diagram is in
    /// the context.
    /// </summary>
    public bool Update([NotNull] IDataContext context, [NotNull] ActionPresentation presentation, [NotNull] DelegateUpdate nextUpdate)
    {
      return true;
    }

    public void Execute([NotNull] IDataContext context, [NotNull] DelegateExecute nextExecute)
    {
      // For any other diagram kind, or none at all, the cast yields null and the click does
      // nothing.
      var descriptor = context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as ArchitectureGraphDescriptor;
      if (descriptor == null) return;
      descriptor.ArchitectureYFilesWrapper.CollapseAll();
    }
  }
}
