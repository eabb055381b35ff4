/*
 * A session record with a fixed summary, plus start and stop times set after construction.
 */
using System;

namespace DORSANEX.Plugin.Dal
{
  public class SessionInfo
  {
    public SessionInfo(string summary)
    {
      Summary = summary;
    }

    public string Summary { get; }
    public DateTime StartTime { get; set; }
    public DateTime StopTime { get; set; }
  }
}
