/*
 * Collects the profiler's data rules for the constants that the front end asks about. Shell and
 * solution providers register with a lifetime, which adds them immediately and removes them when
 * it ends. GetDataRules copies the registered list under the lock, appends the active snapshot's
 * provider if that snapshot's container has one, and gathers each provider's rules into a single
 * list in that order.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.ViewModelSharedInterfaces;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.ShellComponents
{
  /// <summary>Offers data rules for a constant of the front end's data context.</summary>
  public interface IRiderDataRuleProvider
  {
    IEnumerable<IDataRule> GetDataRules(RdDataConstant constant);
  }

  public interface IRiderDataRuleProviderPerShell : IRiderDataRuleProvider
  {
  }

  public interface IRiderDataRuleProviderPerSolution : IRiderDataRuleProvider
  {
  }

  public interface IRiderDataRuleProviderPerSnapshot : IRiderDataRuleProvider
  {
  }

  /// <summary>
  /// The profiler's data rules for the front end's data context: those of the shell's and the solution's providers,
  /// then those of the active snapshot's.
  /// </summary>
  [ShellComponent]
  public class RiderDataRuleProvider
  {
    private readonly List<IRiderDataRuleProvider> myProviders = new List<IRiderDataRuleProvider>();
    private readonly IDataSink<IComponentContainer> myActiveSnapshot;

    public RiderDataRuleProvider(Lifetime lifetime, IActiveSnapshotComponentTracker activeSnapshotComponentTracker)
    {
      // The sink follows the tracker's current container for the lifetime, and its Value is null
      // while no snapshot is active.
      myActiveSnapshot = activeSnapshotComponentTracker.Provider.ToSink(lifetime);
    }

    public void AddDataRuleProvider(Lifetime lifetime, IRiderDataRuleProviderPerShell provider) => Add(lifetime, provider);

    public void AddSolutionDataRuleProvider(Lifetime lifetime, IRiderDataRuleProviderPerSolution provider) => Add(lifetime, provider);

    public IEnumerable<IDataRule> GetDataRules(RdDataConstant constant)
    {
      IRiderDataRuleProvider[] providers;
      // The list is copied under the lock, so the providers' own GetDataRules calls run without
      // the lock held, and registrations made meanwhile do not disturb the iteration.
      lock (myProviders) providers = myProviders.ToArray();
      var snapshotProvider = myActiveSnapshot.Value?.TryGetComponent<IRiderDataRuleProviderPerSnapshot>();
      if (snapshotProvider != null)
        providers = providers.Concat(new[] {snapshotProvider}).ToArray();
      // ToList evaluates the rules immediately, so they come from the providers present at this
      // moment rather than at enumeration time.
      return providers.SelectMany(provider => provider.GetDataRules(constant)).ToList();
    }

    /// <summary>
    /// Bracket adds the provider now and removes it when the lifetime ends; a provider registered
    /// twice is listed twice, and each ending lifetime removes one entry.
    /// </summary>
    private void Add(Lifetime lifetime, IRiderDataRuleProvider provider) =>
      lifetime.Bracket(() => { lock (myProviders) myProviders.Add(provider); }, () => { lock (myProviders) myProviders.Remove(provider); });
  }
}
