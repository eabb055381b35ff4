/*
 * Records that a process started, with its id, its parent's id and its image name, all fixed at
 * construction.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class ProcessStart
  {
    public ProcessStart(int processId, int parentProcessId, string imageName)
    {
      ProcessId = processId;
      ParentProcessId = parentProcessId;
      ImageName = imageName;
    }

    public int ProcessId { get; }
    public int ParentProcessId { get; }
    public string ImageName { get; }
  }
}
