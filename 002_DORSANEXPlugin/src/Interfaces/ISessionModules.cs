/*
 * Observable dictionary of runtime modules, keyed by an unsigned 64-bit value.
 */
using DORSANEX.Plugin.Metadata;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces
{
  public interface ISessionModules
  {
    IDictionaryEvents<ulong, RuntimeModule> Modules { get; }
  }
}
