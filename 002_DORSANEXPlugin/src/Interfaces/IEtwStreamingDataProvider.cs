/*
 * Streams session data as typed signals: the session header, module and method loads, method
 * offsets, GC start, end and heap stats, and compound allocation ticks.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IEtwStreamingDataProvider
  {
    /// <summary>
    /// These two signals carry no payload and mark the end of streaming and of rundown.
    /// </summary>
    ISimpleSignal StreamingFinished { get; }
    ISimpleSignal RundownFinished { get; }

    ISignal<SessionHeader> OnSessionHeader { get; }
    ISignal<ModuleLoad> OnModuleLoad { get; }
    ISignal<MethodLoad> OnMethodLoad { get; }
    ISignal<MethodOffsets> OnMethodOffsets { get; }
    ISignal<GcStart> OnGcStart { get; }
    ISignal<GcEnd> OnGcEnd { get; }
    ISignal<GcHeapStats> OnGcHeapStats { get; }
    
    ISignal<CompoundAllocationTick> OnCompoundAllocationTick { get; }
    
    void StartProcessing();
  }
}
