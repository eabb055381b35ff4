// Stand-in for the IDE platform's change manager (JetBrains.Application.changes.ChangeManager): the changes that
// providers or objects report, passed on to the listeners of Changed2 and to the registered providers that depend on
// where they happened. Plain: a change goes out as it is reported, in a map of its own.
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.changes
{
  public class ChangeManager
  {
    private readonly List<IChangeProvider> myProviders = new List<IChangeProvider>();
    private readonly List<KeyValuePair<IChangeProvider, object>> myDependencies = new List<KeyValuePair<IChangeProvider, object>>();

    public ISignal<ChangeEventArgs> Changed2 { get; } = new Signal<ChangeEventArgs>("ChangeManager.Changed2");

    public void RegisterChangeProvider(Lifetime lifetime, IChangeProvider provider)
    {
      lock (myProviders) myProviders.Add(provider);
      lifetime.OnTermination(() => { lock (myProviders) myProviders.Remove(provider); });
    }

    public void AddDependency(IChangeProvider provider, object source)
    {
      lock (myProviders) myDependencies.Add(new KeyValuePair<IChangeProvider, object>(provider, source));
    }

    /// <summary>Reports the change of the provider or object: to Changed2, then to each provider depending on it.</summary>
    public void OnProviderChanged(object source, object change)
    {
      var map = new ChangeMap(source, change);
      Changed2.Fire(new ChangeEventArgs(map));
      List<IChangeProvider> dependents;
      lock (myProviders)
        dependents = myProviders.Where(provider => myDependencies.Any(pair => pair.Key == provider && Equals(pair.Value, source))).ToList();
      foreach (var provider in dependents)
        provider.Execute(map);
    }
  }
}
