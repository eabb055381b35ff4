/*
 * Reports allocation ticks on the small object heap whose type name IsClosureType accepts, as
 * closure issues. The rest of the allocation handling comes from AllocationInspection.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  /// <summary>
  /// Allocations of closure objects.
  /// </summary>
  public class ClosureInspection : AllocationInspection
  {
    public ClosureInspection(Lifetime lifetime, IEtwEventsProvider etwEventsProvider, IAsyncDataControllerGroup asyncDataControllerGroup)
      : base(lifetime, etwEventsProvider, asyncDataControllerGroup, IssueType.Closure)
    {
    }

    /// <summary>
    /// Both conditions must hold, so closure types allocated on the large object heap are not
    /// counted here.
    /// </summary>
    protected override bool Accepts(EtwStreamingDal.AllocationTick tick) =>
      tick.AllocationKind == EtwStreamingDal.AllocationTick.SohAllocationKind && IsClosureType(tick.TypeName);
  }
}
