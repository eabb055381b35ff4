/*
 * Offers a signal with no payload that is fired when a build starts.
 */
using JetBrains.Application;
using JetBrains.Util;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces.IdeEvents
{
  public interface IBuildMonitor
  {
    ISimpleSignal BuildStartingSignal { get; }
  }
}
