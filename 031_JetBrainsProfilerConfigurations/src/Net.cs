/*
 * Defines the .NET option lists. The Linux profile gets two sampling variants, while Net, used by
 * the Windows profile, offers sampling, tracing, line-by-line and timeline.
 */
using System.Collections.Generic;

namespace JetBrains.Profiler.Configurations {
  class NetLinux : Node {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new SamplingLinux(),
          new SamplingLinuxExperimental(),
        };
      }
    }
  }

  class Net : Node {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new Sampling(),
          new Tracing(),
          new LineByLine(),
          new Timeline(),
        };
      }
    }
  }
}
