// Stand-in for the IDE platform's processes (JetBrains.Application.Processes.ISolutionProcessStartInfoPatcher): the
// solution's patcher of the processes started for it. Plain.
namespace JetBrains.Application.Processes
{
  public interface ISolutionProcessStartInfoPatcher : IProcessStartInfoPatcher
  {
  }
}
