/*
 * Contract for creating an ICLRDebugging instance.
 */
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.ClrDebugging
{
  public interface IClrDebuggingFactory
  {
    ICLRDebugging CreateClrDebugging();
  }
}
