// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupSummaryTrackerComponents): the services a summary
// tracker uses. Plain: a data object.
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Tooltips;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupSummaryTrackerComponents
  {
    public IShellLocks Locks { get; set; }
    public IWindowsHookManager WindowsHookManager { get; set; }
    public LookupAndParameterInfoLayoutersManager LookupAndParameterInfoLayoutersManager { get; set; }
    public IActionManager ActionManager { get; set; }
    public ITooltipManager TooltipManager { get; set; }
  }
}
