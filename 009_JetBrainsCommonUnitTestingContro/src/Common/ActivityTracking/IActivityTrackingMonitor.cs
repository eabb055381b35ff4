namespace JetBrains.Common.ActivityTracking
{
  /// <summary>
  /// Sends usage hits (views shown, parameter values, the environment) while it is turned on.
  /// </summary>
  public interface IActivityTrackingMonitor
  {
    void TurnOn();

    void TurnOff();

    void TrackViewShown(string category, string viewName, string details = null);

    void TrackStringValue(string category, string name, string value);

    void TrackEnvironment();
  }

  public interface IActivityTrackingMonitorFactory
  {
    IActivityTrackingMonitor CreateGoogleMonitor(string trackingId);
  }
}
