/*
 * Records that the process with the given id stopped.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class ProcessStop
  {
    public ProcessStop(int processId)
    {
      ProcessId = processId;
    }

    public int ProcessId { get; }
  }
}
