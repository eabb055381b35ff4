/*
 * Offers three preset meters for tracing: CPU time, wall-clock time and depth. It also declares a
 * binding from PerformanceInfo to the name MeterKind.
 */
using System.Collections.Generic;
using JetBrains.Profiler.Windows.Info;

namespace JetBrains.Profiler.Configurations {
  public class TracingMeterKinds : EnumValueNode<MeterKind> {
    protected override IEnumerable<MeterKind> Values {
      get { return new List<MeterKind> {MeterKind.Preset__CpuTime, MeterKind.Preset__WallClockTime, MeterKind.Preset__Depth}; }
    }

    public override Dictionary<System.Type, string> BindTo {
      get {
        var bindTo = new Dictionary<System.Type, string>();
        bindTo.Add(typeof(PerformanceInfo), "MeterKind");
        return bindTo;
      }
    }
  }
}
