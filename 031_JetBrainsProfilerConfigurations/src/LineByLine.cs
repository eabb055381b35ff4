/*
 * Lists the settings offered under line-by-line profiling. Each read of Children builds new
 * instances in this fixed order, which is identical to the Tracing list.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class LineByLine : Node {
    
    public override List<Node> Children {
      get {
        return new List<Node> {
          new StartMode(),
          new ProfileChildProcesses(),
          new AdvancedHeader(),
          new TracingMeterKinds(),
          new EnableJitInlining(),
          new PrecisionMode(),
        };
      }
    }
  }
}
