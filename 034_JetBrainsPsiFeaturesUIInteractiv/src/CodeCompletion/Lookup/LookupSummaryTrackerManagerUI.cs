/*
 * Solution component that attaches at most one summary tracker to each lookup window. It gathers
 * the shared services once into a components object that every tracker it creates reuses. Each
 * tracker is stored in the lookup's data under a static key.
 */
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  [SolutionComponent]
  public class LookupSummaryTrackerManagerUI : LookupSummaryTrackerManagerBase
  {
    private readonly LookupSummaryTrackerComponents myComponents;

    internal static readonly Key<LookupSummaryTracker> LookupSummaryTrackerKey = new Key<LookupSummaryTracker>("LOOKUP_SUMMARY_TRACKER_KEY");

    public LookupSummaryTrackerManagerUI(IShellLocks locks, IWindowsHookManager windowsHookManager, LookupAndParameterInfoLayoutersManager layoutersManager)
    {
      myComponents = new LookupSummaryTrackerComponents
                     {
                       Locks = locks,
                       WindowsHookManager = windowsHookManager,
                       LookupAndParameterInfoLayoutersManager = layoutersManager
                     };
    }

    public void TrackWindow(LookupBase lookup)
    {
      // A lookup that already has a tracker is left alone, so repeated calls never hook its events
      // twice.
      if(lookup.GetData(LookupSummaryTrackerKey) == null)
      {
        lookup.PutData(LookupSummaryTrackerKey, new LookupSummaryTracker(lookup, myComponents));
      }
    }
  }
}
