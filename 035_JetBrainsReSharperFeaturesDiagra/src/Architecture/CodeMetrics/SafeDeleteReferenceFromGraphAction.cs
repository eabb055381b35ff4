/*
 * Diagram action that starts the IDE's Safe Delete from a selection of module references. Update
 * enables the action only when every selected item's tag is a module-to-module reference of weight
 * 0. Execute does not read the selection itself; it queues a call that looks up the action
 * registered as "SafeDelete" and runs it.
 */
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Handlers;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Resources.Shell;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Model;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  [Action("SafeDeleteEdge", "Safe Delete Reference", Id = 2563)]
  public class SafeDeleteReferenceFromGraphAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var items = context.GetData(DiagramDescriptorBase.YFilesModelItems);
      if (items == null)
        return false;
      // A null tag or a tag that is not such a reference yields null, which never equals 0; an
      // empty selection passes All and enables the action.
      if (items.All(item => (item.Tag as IArchitectureModuleToModuleReference)?.Weight == 0))
        return true;
      return false;
    }


    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      // Execution is queued through the shell invocator instead of running inline, and nextExecute
      // is not called.
      Shell.Instance.Invocator.ExecuteOrQueue(
        "Safe delete reference",
        () =>
        {
          var actionManager = Shell.Instance.Components.ActionManager();
          actionManager.Defs.GetActionDefById("SafeDelete")
            .EvaluateAndExecute(actionManager);
        }
      );
    }
  }
}
