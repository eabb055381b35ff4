/*
 * Supplies the build-starting signal that the Dorsanex scope takes. The signal is created on the
 * eternal lifetime, so it lasts as long as the process, and nothing in this class fires it.
 */
using JetBrains.Application.changes;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Threading;
using DORSANEX.Plugin.Interfaces.IdeEvents;

namespace JetBrains.DORSANEX.Ide.Rider.IdeEvents
{
  public class BuildMonitor : IBuildMonitor
  {
    public BuildMonitor()
    {
      BuildStartingSignal = new SimpleSignal(Lifetime.Eternal, nameof(BuildMonitor));
    }

    public ISimpleSignal BuildStartingSignal { get; }
  }
}
