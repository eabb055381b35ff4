/*
 * Windows profiling by runtime. .NET gets the full Net option set, while Mono and Unity share
 * their nodes with the Linux profile.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations.Windows {
  class Profile : DictNode<Runtime> {
    public override Dictionary<Runtime, Node> ChildrenDict {
      get {
        return new Dictionary<Runtime, Node> {
          {Runtime.Net, new Net()},
          {Runtime.Mono, new Mono()},
          {Runtime.Unity, new Unity()},
        };
      }
    }
  }
}
