// Stand-in for the IDE platform's processes (JetBrains.Application.Processes.IProcessStartInfoPatcher): what the IDE
// adds to a process it starts. Plain.
using System.Diagnostics;

namespace JetBrains.Application.Processes
{
  public interface IProcessStartInfoPatcher
  {
    /// <summary>The start info to start the process with.</summary>
    ProcessStartInfo Patch(ProcessStartInfo startInfo);
  }
}
