using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  /// <summary>
  /// Allocations on the small object heap other than closures, which the closure inspection takes.
  /// The thresholds and the count limit keep the top ones.
  /// </summary>
  public class TopSohInspection : AllocationInspection
  {
    public TopSohInspection(Lifetime lifetime, IEtwEventsProvider etwEventsProvider, IAsyncDataControllerGroup asyncDataControllerGroup)
      : base(lifetime, etwEventsProvider, asyncDataControllerGroup, IssueType.TopSoh)
    {
    }

    protected override bool Accepts(EtwStreamingDal.AllocationTick tick) =>
      tick.AllocationKind == EtwStreamingDal.AllocationTick.SohAllocationKind && !IsClosureType(tick.TypeName);
  }
}
