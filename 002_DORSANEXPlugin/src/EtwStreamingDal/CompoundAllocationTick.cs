/*
 * Pairs an allocation tick with the call stack captured for it, so both travel as one immutable
 * value.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class CompoundAllocationTick
  {
    public CompoundAllocationTick(AllocationTick allocationTick, CallStack callStack)
    {
      AllocationTick = allocationTick;
      CallStack = callStack;
    }

    public AllocationTick AllocationTick { get; }
    public CallStack CallStack { get; }
  }
}
