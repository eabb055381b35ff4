using JetBrains.Profiler.Windows.Info;

namespace JetBrains.Profiler.Windows.Argument.Presenter
{
  /// <summary>The names of a launched program's options, as an editor shows them; the short form leaves out the qualifier.</summary>
  public static class StandaloneArgumentPresenter
  {
    public static string GetProfileChildProcessesName(bool full) => full ? "Profile child processes" : "Child processes";
  }
}

namespace JetBrains.Profiler.Windows.Info.Presenter
{
  /// <summary>The names of a performance profile's options, as an editor shows them.</summary>
  public static class PerformanceInfoPresenter
  {
    public static string GetEnableJitInliningName(bool full) => full ? "Enable inlining of JIT-compiled methods" : "JIT inlining";

    public static string GetPrecisionModeName(bool full) => full ? "High accuracy (slower profiling)" : "High accuracy";

    public static string GetStartImmediatelyName(bool full) => full ? "Collect profiling data from start" : "From start";

    public static string GetMeterKindName(MeterKind kind)
    {
      switch (kind)
      {
        case MeterKind.Preset__CpuTime:
          return "CPU time";
        case MeterKind.Preset__WallClockTime:
          return "Wall time";
        case MeterKind.Preset__Depth:
          return "Call count";
        default:
          throw new System.ArgumentOutOfRangeException(nameof(kind), kind, null);
      }
    }
  }

  /// <summary>The names of a timeline profile's options, as an editor shows them.</summary>
  public static class TimelineInfoPresenter
  {
    public static string GetEnableTplName(bool full) => full ? "Collect TPL data" : "TPL";

    public static string GetEnableDebugOutputName(bool full) => full ? "Collect debug output" : "Debug output";

    public static string GetEnableNativeAllocationsName(bool full) => full ? "Collect native memory allocations" : "Native allocations";
  }
}
