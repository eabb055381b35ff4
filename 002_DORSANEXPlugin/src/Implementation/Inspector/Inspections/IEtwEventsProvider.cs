/*
 * Publishes allocation ticks and an end-of-streaming notification for inspections to subscribe to.
 * ISignal carries a payload with each event; ISimpleSignal carries none.
 */
using DORSANEX.Plugin.DorsanexEtwCollector;
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.DataFlow.Impl;
using JetBrains.Lifetimes;
using JetBrains.Platform.Etw;
using JetBrains.Threading;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  public interface IEtwEventsProvider
  {
    ISignal<AllocationTick> OnAllocationTick { get; }
    
    ISimpleSignal StreamingFinished { get; }
  }
}
