/*
 * Turns each compound allocation tick from the streaming provider into an AllocationTick that
 * carries the tick, its resolved stack trace and the tree node for that stack, then fires it on
 * OnAllocationTick. The subscription lasts for the given lifetime, and StreamingFinished is passed
 * straight through from the provider.
 */
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public class EtwEventsProvider : IEtwEventsProvider
  {
    public ISignal<AllocationTick> OnAllocationTick { get; } = new Signal<AllocationTick>("OnAllocationTick");
    public ISimpleSignal StreamingFinished { get; }

    public EtwEventsProvider(Lifetime lifetime,
                             [NotNull]IEtwStreamingDataProvider etwStreamingDataProvider,
                             [NotNull]IBacktraceTreeResolver backtraceTreeResolver)
    {
      etwStreamingDataProvider.OnCompoundAllocationTick.Advise(lifetime, tick =>
                                                                         {
                                                                           var allocationTick = new AllocationTick {Tick = tick.AllocationTick};
                                                                           // Resolve fills StackTrace through the out argument
                                                                           // and returns the deepest tree node, so both are set
                                                                           // before the tick is fired.
                                                                           allocationTick.BacktraceNode = backtraceTreeResolver.Resolve(tick.CallStack, out allocationTick.StackTrace);
                                                                           OnAllocationTick.Fire(allocationTick);
                                                                         });

      StreamingFinished = etwStreamingDataProvider.StreamingFinished;
    }
  }
}
