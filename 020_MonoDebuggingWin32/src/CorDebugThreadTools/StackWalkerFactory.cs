/*
 * Maps a StackWalkerType to a walker: Live to the chain-based walker, Dump to the ICorDebugThread3
 * walker. Each call makes a new instance, and any other value throws.
 */
using System;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  
  public class StackWalkerFactory : IStackWalkerFactory
  {
    public ICorStackWalker CreateStackWalker(StackWalkerType type)
    {
      switch (type)
      {
        case StackWalkerType.Live:
          return new CorLiveStackWalker();
        case StackWalkerType.Dump:
          return new CorDumpStackWalker();
        default:
          throw new InvalidOperationException($"Unknown StackWalkerType {type}");
      }
    }
  }
}
