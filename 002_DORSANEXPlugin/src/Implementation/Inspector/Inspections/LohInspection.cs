/*
 * Reports every allocation tick of the large object heap kind as a Loh issue, whatever the
 * allocated type. The rest of the allocation handling comes from AllocationInspection.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  /// <summary>
  /// Allocations on the large object heap.
  /// </summary>
  public class LohInspection : AllocationInspection
  {
    public LohInspection(Lifetime lifetime, IEtwEventsProvider etwEventsProvider, IAsyncDataControllerGroup asyncDataControllerGroup)
      : base(lifetime, etwEventsProvider, asyncDataControllerGroup, IssueType.Loh)
    {
    }

    /// <summary>
    /// There is no type filter: any type name passes.
    /// </summary>
    protected override bool Accepts(EtwStreamingDal.AllocationTick tick) =>
      tick.AllocationKind == EtwStreamingDal.AllocationTick.LohAllocationKind;
  }
}
