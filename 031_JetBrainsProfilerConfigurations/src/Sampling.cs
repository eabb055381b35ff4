/*
 * Sampling variants share one generic base. Its children are start mode, child processes, the
 * advanced header and a meter-kind node chosen by the type argument.
 */
using System.Collections.Generic;
using JetBrains.Profiler.Windows.Info;

namespace JetBrains.Profiler.Configurations {
  public class AdvancedHeader : LeafNode {
  }

  public class SamplingLinux : SamplingBase<SamplingMeterKindsLinux> {
    
  }

  public class SamplingLinuxExperimental : SamplingLinux {
  }
  
  class Sampling : SamplingBase<SamplingMeterKinds> {
    
  }

  /// <summary>
  /// The new() constraint lets the getter construct TMeterKind directly as the fourth child.
  /// </summary>
  public class SamplingBase<TMeterKind> : Node where TMeterKind : Node, new() {
    public override List<Node> Children {
      get {
        return new List<Node> {
          new StartMode(),
          new ProfileChildProcesses(),
          new AdvancedHeader(),
          new TMeterKind(),
        };
      }
    }
  }
}
