using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.Profiler.Zones
{
  /// <summary>
  /// The profiler's core components.
  /// </summary>
  [ZoneDefinition]
  public interface IProfilerZone : IZone
  {
  }

  /// <summary>
  /// Timeline profiling.
  /// </summary>
  [ZoneDefinition]
  public interface ITimelineProfilerZone : IZone
  {
  }

  /// <summary>
  /// Sampling, tracing and line-by-line profiling.
  /// </summary>
  [ZoneDefinition]
  public interface IPerformanceProfilerZone : IZone
  {
  }
}

namespace JetBrains.DotTrace.Features.Zones
{
  /// <summary>
  /// The viewer of timeline snapshots.
  /// </summary>
  [ZoneDefinition]
  public interface ITimelineViewerZone : IZone
  {
  }
}
