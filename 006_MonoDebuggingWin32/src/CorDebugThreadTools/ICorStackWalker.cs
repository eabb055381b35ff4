/*
 * Stack walking contract: a walker returns a thread's frames as a read-only list, and the factory
 * creates one for either the Live or the Dump StackWalkerType.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.CorDebugThreadTools
{
  public enum StackWalkerType
  {
    Live,
    Dump
  }

  public interface ICorStackWalker
  {
    IReadOnlyList<ICorDebugFrame> Walk([NotNull] ICorDebugThread thread);
  }

  public interface IStackWalkerFactory
  {
    ICorStackWalker CreateStackWalker(StackWalkerType type);
  }
}
