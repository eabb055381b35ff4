using JetBrains.Profiler.Configuration.Info;

namespace JetBrains.Profiler.Windows.Info
{
  /// <summary>
  /// What a sampling, tracing or line-by-line profile measures time with.
  /// </summary>
  public enum MeterKind
  {
    Preset__CpuTime,
    Preset__WallClockTime,
    Preset__Depth,
  }

  /// <summary>
  /// The settings of a performance profile that the option tree binds to by name.
  /// </summary>
  public class PerformanceInfo : IInfo
  {
    public MeterKind MeterKind { get; set; }
    public bool EnableJitInlining { get; set; }
    public bool PrecisionMode { get; set; }
    public bool StartImmediately { get; set; } = true;

    public IInfo Clone() => (IInfo) MemberwiseClone();
  }

  /// <summary>
  /// The settings of a timeline profile that the option tree binds to by name.
  /// </summary>
  public class TimelineInfo : IInfo
  {
    public bool EnableNativeAllocations { get; set; }
    public bool EnableTpl { get; set; }
    public bool EnableDebugOutput { get; set; }
    public bool StartImmediately { get; set; } = true;

    public IInfo Clone() => (IInfo) MemberwiseClone();
  }
}
