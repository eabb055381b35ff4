/*
 * Tracing settings. These are the same six children, in the same order, as the line-by-line node,
 * including the tracing meter kinds and JIT inlining.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class Tracing : Node {
    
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
