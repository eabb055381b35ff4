/*
 * Client thread that also carries its backend thread object.
 */
using Mono.Debugging.Client.Threads;

namespace Mono.Debugging.Backend.Threads
{
  public interface IThread<out TThread> : Client.Threads.IThread
  {
    TThread Thread { get; }
  }
}
