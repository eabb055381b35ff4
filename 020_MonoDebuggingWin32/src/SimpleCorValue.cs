/*
 * Wraps a raw ICorDebugValue as an ICorValue; instances come only from Create because the
 * constructor is private.
 */
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32
{
  public class SimpleCorValue : ICorValue
  {
    private SimpleCorValue(ICorDebugValue value)
    {
      Value = value;
    }

    public ICorDebugValue Value { get; private set; }

    public static SimpleCorValue Create(ICorDebugValue value)
    {
      return new SimpleCorValue(value);
    }
  }
}
