/*
 * The Unity timeline offers only start mode and child-process settings, the same as the Mono
 * timeline.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class UnityTimeline : Node  {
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
