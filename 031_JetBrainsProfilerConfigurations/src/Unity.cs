/*
 * Unity runtime node whose only child is the Unity timeline option.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class Unity : Node {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new UnityTimeline(),
        };
      }
    }
  }
}
