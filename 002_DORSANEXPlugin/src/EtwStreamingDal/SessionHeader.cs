/*
 * Holds a session's target process id and whether rundown is on, in writable public fields.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class SessionHeader
  {
    public int ProcessId;
    public bool WithRundown;

    public SessionHeader(int processId, bool withRundown)
    {
      ProcessId = processId;
      WithRundown = withRundown;
    }
  }
}
