// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupSummaryTrackerManagerBase): the base of the
// summary tracker managers; the manager's calls go to the TrackWindow the class made declares.
using System;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public abstract class LookupSummaryTrackerManagerBase : ILookupSummaryTrackerManager
  {
    private readonly Action<LookupBase> myTrackWindow;

    protected LookupSummaryTrackerManagerBase()
    {
      myTrackWindow = (Action<LookupBase>) Delegate.CreateDelegate(typeof(Action<LookupBase>), this, "TrackWindow");
    }

    void ILookupSummaryTrackerManager.TrackWindow(LookupBase lookup) => myTrackWindow(lookup);
  }
}
