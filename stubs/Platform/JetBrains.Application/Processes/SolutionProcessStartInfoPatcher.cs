// Stand-in for the IDE platform's processes (JetBrains.Application.Processes.SolutionProcessStartInfoPatcher): the
// solution component that patches the processes started for the solution. Plain: the solution's settings that it
// would apply are not rebuilt, so the start info is left as it is.
using System.Diagnostics;

namespace JetBrains.Application.Processes
{
  public class SolutionProcessStartInfoPatcher : ISolutionProcessStartInfoPatcher
  {
    public ProcessStartInfo Patch(ProcessStartInfo startInfo) => startInfo;
  }
}
