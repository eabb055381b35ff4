/*
 * Identifies a monitored process by id and image name, together with a Lifetime. Unlike the event
 * records, its fields are public and writable.
 */
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class MonitoringProcessInfo
  {
    public int ProcessId;
    public string ImageName;
    public Lifetime Lifetime;

    public MonitoringProcessInfo(int processId, Lifetime lifetime, string imageName)
    {
      ProcessId = processId;
      Lifetime = lifetime;
      ImageName = imageName;
    }
  }
}
