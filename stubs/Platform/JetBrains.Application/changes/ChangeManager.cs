// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.ChangeManager): the changes providers
// report, passed on to the listeners of Changed2. Plain: a change goes out as it is reported, in a map of its own.
using JetBrains.DataFlow;

namespace JetBrains.Application.changes
{
  public class ChangeManager
  {
    public ISignal<ChangeEventArgs> Changed2 { get; } = new Signal<ChangeEventArgs>("ChangeManager.Changed2");

    public void OnProviderChanged(IChangeProvider provider, object change) => Changed2.Fire(new ChangeEventArgs(new ChangeMap(provider, change)));
  }
}
