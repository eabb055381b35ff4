/*
 * Maps each runtime to its Linux profiling options. .NET uses the Linux sampling variants, while
 * Mono and Unity reuse the shared timeline nodes.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations.Linux {
  class Profile : DictNode<Runtime> {
    public override Dictionary<Runtime, Node> ChildrenDict {
      get {
        return new Dictionary<Runtime, Node> {
          {Runtime.Net, new NetLinux()},
          {Runtime.Mono, new Mono()},
          {Runtime.Unity, new Unity()},
        };
      }
    }
  }
}
