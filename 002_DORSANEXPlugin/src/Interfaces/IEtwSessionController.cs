/*
 * Exposes the concrete DorsanexEtwController rather than its IDorsanexEtwController interface.
 */
using DORSANEX.Plugin.DorsanexEtwCollector;
using JetBrains.Application;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IEtwSessionController
  {
    DorsanexEtwController DorsanexEtwController { get; }
  }
}
