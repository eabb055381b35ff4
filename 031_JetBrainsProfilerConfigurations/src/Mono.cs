/*
 * Mono runtime node whose only child is the Mono timeline option.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class Mono : Node {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new MonoTimeline(),
        };
      }
    }
  }
}
