/*
 * Creates a named manual-reset system event, whose name is derived from the streaming storage file
 * handle, and exposes that name. Detach signals the event. The event is disposed when either the
 * streaming lifetime or the scope lifetime ends.
 */
using System.Threading;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation
{
  public class Detacher
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<Detacher>();
    
    [CanBeNull]
    private readonly EventWaitHandle myEvent;

    public Detacher(Lifetime scopeLifetime, IEtwStreamingLifetime streamingLifetime, IEtwStreamingStorage etwStreamingStorage)
    {
      // The numeric handle value makes the name unique per open storage file.
      string handle = etwStreamingStorage.StorageFileHandle.DangerousGetHandle().ToString();
      EventName = "dorsanex.detach." + handle;

      // Creation failures are logged and caught, leaving myEvent null, so Detach then does
      // nothing.
      myEvent = ourLogger.Catch(() =>
      {
        var manualResetEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EventName);
        // Intersect ends when either lifetime terminates, which disposes the handle.
        streamingLifetime.Lifetime.Intersect(scopeLifetime).OnTermination(manualResetEvent);

        return manualResetEvent;
      });

      ourLogger.Verbose($"{nameof(EventName)}: `{EventName}`");
    }

    public string EventName { get; }
    
    public void Detach()
    {
      ourLogger.Verbose($"{nameof(Detach)}");
      myEvent?.Set();
    }
  }
}
