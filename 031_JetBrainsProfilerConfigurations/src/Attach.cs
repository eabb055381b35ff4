/*
 * Builds the attach-to-process branch of the configuration tree. Any runtime maps to a node that
 * offers only the Sampling and Timeline options.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations {
  class AttachAllTypes : Node {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new Sampling(),
          new Timeline(),
        };
      }
    }
  }

  class Attach : DictNode<Runtime> {
    public override Dictionary<Runtime, Node> ChildrenDict {
      get {
        // Runtime.Any is the only key in this dictionary.
        return new Dictionary<Runtime, Node> {
          {Runtime.Any, new AttachAllTypes()},
        };
      }
    }
  }
}
