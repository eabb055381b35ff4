/*
 * The Mono timeline offers only start mode and child-process settings, without the advanced
 * header.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
    class MonoTimeline : Node {

    public override List<Node> Children {
      get {
        return new List<Node> {
          new StartMode(),
          new ProfileChildProcesses(),
        };
      }
    }
  }
}
