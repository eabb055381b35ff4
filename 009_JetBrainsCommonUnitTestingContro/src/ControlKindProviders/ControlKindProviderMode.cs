namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders
{
  /// <summary>
  /// What a launch collects: coverage, or performance data. The performance profiler's launches register as
  /// Trace, which is the same mode as Performance.
  /// </summary>
  public enum ControlKindProviderMode
  {
    Coverage,
    Performance,
    Trace = Performance,
  }
}
