/*
 * Declares the profiler's configuration nodes and binds each to a named property on an argument or
 * info type. Each node returns a map from the target type to that property's name, and StartMode
 * returns two maps, one for API control and one for starting at once. The enum nodes also list
 * which MeterKind values they offer: both CPU and wall-clock time on Windows, and only wall-clock
 * time on Linux. Every getter builds a new collection on each call. The property names are plain
 * strings, so renaming a target property breaks the binding without a compile error.
 */
using System;
using System.Collections.Generic;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;

namespace JetBrains.Profiler.Configurations {
  /// <summary>
  /// Manual or API control of profiling; the control kind lives in the core options, the start-immediately
  /// flag in the info of the profiling kind.
  /// </summary>
  public class StartMode : LeafNode {
    /// <summary>
    /// Maps CoreOptions to its ControlKind property; this node does not override BindTo but exposes
    /// two separate maps.
    /// </summary>
    public Dictionary<Type, string> UseApiBindTo {
      get { return new Dictionary<Type, string> {{typeof(CoreOptions), "ControlKind"}}; }
    }

    /// <summary>
    /// One node feeds two targets: the same StartImmediately property name on both PerformanceInfo
    /// and TimelineInfo.
    /// </summary>
    public Dictionary<Type, string> StartImmediatelyBindTo {
      get {
        return new Dictionary<Type, string> {
          {typeof(PerformanceInfo), "StartImmediately"},
          {typeof(TimelineInfo), "StartImmediately"},
        };
      }
    }
  }

  /// <summary>
  /// Each boolean node binds to exactly one property; the string must match the property name on
  /// the target type.
  /// </summary>
  public class ProfileChildProcesses : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(StandaloneArgument), "ProfileChildProcesses"}}; }
    }
  }

  public class EnableJitInlining : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(PerformanceInfo), "EnableJitInlining"}}; }
    }
  }

  public class PrecisionMode : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(PerformanceInfo), "PrecisionMode"}}; }
    }
  }

  public class EnableNativeAllocations : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(TimelineInfo), "EnableNativeAllocations"}}; }
    }
  }

  public class EnableTpl : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(TimelineInfo), "EnableTpl"}}; }
    }
  }

  public class EnableDebugOutput : BooleanValueNode {
    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(TimelineInfo), "EnableDebugOutput"}}; }
    }
  }

  /// <summary>
  /// Sampling on Windows measures CPU time or wall-clock time.
  /// </summary>
  public class SamplingMeterKinds : EnumValueNode<MeterKind> {
    /// <summary>
    /// The values offered for choice, in this order: CPU time first, then wall-clock time.
    /// </summary>
    protected override IEnumerable<MeterKind> Values {
      get { return new List<MeterKind> {MeterKind.Preset__CpuTime, MeterKind.Preset__WallClockTime}; }
    }

    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(PerformanceInfo), "MeterKind"}}; }
    }
  }

  /// <summary>
  /// Sampling on Linux measures wall-clock time only.
  /// </summary>
  public class SamplingMeterKindsLinux : EnumValueNode<MeterKind> {
    /// <summary>
    /// Offers a single value, so on Linux the choice is fixed to wall-clock time while still
    /// writing PerformanceInfo.MeterKind.
    /// </summary>
    protected override IEnumerable<MeterKind> Values {
      get { return new List<MeterKind> {MeterKind.Preset__WallClockTime}; }
    }

    public override Dictionary<Type, string> BindTo {
      get { return new Dictionary<Type, string> {{typeof(PerformanceInfo), "MeterKind"}}; }
    }
  }
}
