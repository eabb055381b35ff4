/*
 * Exposes one boolean setting, IsExecuteAsIs.
 */
using JetBrains.Lifetimes;

namespace Mono.Debugging.Win32
{
  public interface IRuntimeExecution
  {
    bool IsExecuteAsIs { get; }
  }
}
