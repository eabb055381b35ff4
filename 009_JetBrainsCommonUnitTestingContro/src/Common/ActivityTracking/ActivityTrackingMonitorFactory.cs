/*
 * The factory builds monitors that share one random client id. Each monitor takes the endpoint
 * from an environment variable when it is created. A monitor starts off and must be turned on
 * before its Track methods send anything. Each hit becomes a form-encoded POST carrying the
 * protocol version, tracking id, client id and hit fields.
 */
using System;
using System.Net;
using JetBrains.Application;
using JetBrains.Util;

namespace JetBrains.Common.ActivityTracking
{
  /// <summary>
  /// Makes monitors that post each hit in the analytics measurement-protocol form to the endpoint named by the
  /// setting ACTIVITY_TRACKING_ENDPOINT (an environment variable). With no endpoint set, no hit leaves the process.
  /// </summary>
  [ShellComponent]
  public class ActivityTrackingMonitorFactory : IActivityTrackingMonitorFactory
  {
    public const string EndpointVariable = "ACTIVITY_TRACKING_ENDPOINT";

    /// <summary>
    /// One anonymous client id for the whole run.
    /// </summary>
    private readonly string myClientId = Guid.NewGuid().ToString();

    public IActivityTrackingMonitor CreateGoogleMonitor(string trackingId)
    {
      var endpoint = Environment.GetEnvironmentVariable(EndpointVariable);
      // The variable is read each time a monitor is created. An empty or unset value gives a null
      // endpoint, and a value that is not an absolute URI makes the Uri constructor throw.
      return new MeasurementProtocolMonitor(trackingId, myClientId, string.IsNullOrEmpty(endpoint) ? null : new Uri(endpoint));
    }

    private class MeasurementProtocolMonitor : IActivityTrackingMonitor
    {
      private readonly ILogger myLogger = Logger.GetLogger(typeof(ActivityTrackingMonitorFactory));
      private readonly string myTrackingId;
      private readonly string myClientId;
      private readonly Uri myEndpoint;
      /// <summary>
      /// The flag is volatile so that TurnOn or TurnOff on one thread is seen by Send on another.
      /// It defaults to false, so hits are dropped until TurnOn.
      /// </summary>
      private volatile bool myIsOn;

      public MeasurementProtocolMonitor(string trackingId, string clientId, Uri endpoint)
      {
        myTrackingId = trackingId;
        myClientId = clientId;
        myEndpoint = endpoint;
      }

      public void TurnOn() => myIsOn = true;

      public void TurnOff() => myIsOn = false;

      /// <summary>
      /// With category "Tests", view "Run" and no details, cd is the escaped "Tests/Run", which is
      /// Tests%2FRun.
      /// </summary>
      public void TrackViewShown(string category, string viewName, string details = null) =>
        Send("t=screenview&cd=" + Escape(category + "/" + viewName + (details == null ? "" : "/" + details)));

      public void TrackStringValue(string category, string name, string value) =>
        Send("t=event&ec=" + Escape(category) + "&ea=" + Escape(name) + "&el=" + Escape(value));

      public void TrackEnvironment() =>
        Send("t=event&ec=Environment&ea=" + Escape(Environment.OSVersion.ToString()) + "&el=" + Escape(Environment.Version.ToString()));

      /// <summary>
      /// Null becomes the empty string, so a missing field is sent empty instead of throwing.
      /// </summary>
      private static string Escape(string value) => Uri.EscapeDataString(value ?? "");

      private void Send(string hit)
      {
        // A monitor that is off, or has no endpoint, returns before building or sending anything.
        if (!myIsOn || myEndpoint == null) return;
        // The client id is added unescaped, since a Guid string holds only hex digits and dashes.
        var payload = "v=1&tid=" + Escape(myTrackingId) + "&cid=" + myClientId + "&" + hit;
        try
        {
          using (var client = new WebClient())
          {
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            // The upload is synchronous on the calling thread. Only WebException is caught and
            // logged; any other exception reaches the caller.
            client.UploadString(myEndpoint, payload);
          }
        }
        catch (WebException e)
        {
          myLogger.Warn("Activity hit not sent: " + e.Message);
        }
      }
    }
  }
}
