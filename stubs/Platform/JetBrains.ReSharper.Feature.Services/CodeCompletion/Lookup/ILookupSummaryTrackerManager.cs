// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.ILookupSummaryTrackerManager): shows a summary of the
// selected item beside a lookup.
namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public interface ILookupSummaryTrackerManager
  {
    void TrackWindow(LookupBase lookup);
  }
}
