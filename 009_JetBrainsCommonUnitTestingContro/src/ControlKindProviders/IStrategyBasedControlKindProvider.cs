using System;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders
{
  /// <summary>
  /// One way of controlling the profiler, chosen by a run's strategy or runtime; providers with higher
  /// priority are asked first.
  /// </summary>
  public interface IStrategyBasedControlKindProvider
  {
    int Priority { get; }

    /// <summary>
    /// Claims the run and returns its settings, or returns null to leave it to the next provider.
    /// </summary>
    Lazy<ControlKindSettings> TryRegisterRun(IUnitTestRun run, ControlKindProviderMode mode);
  }
}
