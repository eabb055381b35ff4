/*
 * Exposes a read-only integer State for objects that implement this holder contract.
 */
namespace Mono.Debugging.Backend.CallStacks.Async
{
  public interface IAsyncStateMachineHolder
  {
    int State { get; }
  }
}
