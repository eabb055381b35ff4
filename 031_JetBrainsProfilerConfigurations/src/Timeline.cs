/*
 * Timeline settings: the common start, child-process and advanced entries, followed by toggles for
 * native allocations, TPL and debug output.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class Timeline : Node {

    public override List<Node> Children {
      get {
        return new List<Node> {
          new StartMode(),
          new ProfileChildProcesses(),
          new AdvancedHeader(),
          new EnableNativeAllocations(),
          new EnableTpl(),
          new EnableDebugOutput(),
        };
      }
    }
  }
}
