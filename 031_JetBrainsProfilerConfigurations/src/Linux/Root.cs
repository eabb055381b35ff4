/*
 * Linux top level of the tree. Only the Profile action is keyed here, with no attach-to-process
 * entry, unlike the Windows root.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations.Linux {
  class Root : DictNode<ProfilingAction> {
    public override Dictionary<ProfilingAction, Node> ChildrenDict {
      get {
        return new Dictionary<ProfilingAction, Node> {
          {ProfilingAction.Profile, new Profile()},
        };
      }
    }
  }
}
