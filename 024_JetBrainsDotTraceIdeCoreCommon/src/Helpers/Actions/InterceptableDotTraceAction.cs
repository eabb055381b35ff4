using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  /// <summary>
  /// A profiler action: its update and execution go through PerformUpdate and PerformExecute, which a host may
  /// intercept by deriving.
  /// </summary>
  public abstract class InterceptableDotTraceAction : IExecutableAction, IAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate) =>
      PerformUpdate(context, presentation, nextUpdate);

    public void Execute(IDataContext context, DelegateExecute nextExecute) => PerformExecute(context, nextExecute);

    protected abstract bool PerformUpdate(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);

    protected abstract void PerformExecute(IDataContext context, DelegateExecute nextExecute);
  }
}
