/*
 * Exposes an underlying ICorDebugValue, which may be null.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32
{
  public interface ICorValue
  {
    [CanBeNull] ICorDebugValue Value { get; }
  }
}
