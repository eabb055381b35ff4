/*
 * Entry point of the configuration tree, keyed by operating system to each platform's root. The
 * static Instance gives callers a shared starting node, though its dictionary is rebuilt on every
 * read.
 */
using System.Collections.Generic;
using JetBrains.Rider.Model;

namespace JetBrains.Profiler.Configurations {
  class Root : DictNode<Os> {
    public static Root Instance = new Root();

    public override Dictionary<Os, Node> ChildrenDict {
      get {
        return new Dictionary<Os, Node> {
          {Os.Windows, new Windows.Root()},
          {Os.Linux, new Linux.Root()},
          {Os.MacOs, new MacOs.Root()},
        };
      }
    }
  }
}
