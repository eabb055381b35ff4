/*
 * Windows top level offers two actions, attaching to a process and profiling, and maps each one to
 * its own branch.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations.Windows {
  class Root : DictNode<ProfilingAction> {
    public override Dictionary<ProfilingAction, Node> ChildrenDict {
      get {
        return new Dictionary<ProfilingAction, Node> {
          {ProfilingAction.AttachToProcess, new Attach()},
          {ProfilingAction.Profile, new Profile()},
        };
      }
    }
  }
}
