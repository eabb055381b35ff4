namespace JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure
{
  /// <summary>
  /// Commands every profiled process connected at ConnectionString to measure or stop.
  /// </summary>
  public interface IMeasureRemoteController
  {
    string ConnectionString { get; }
    void Measure(string groupName = null);
    void StopDropSnapshot();
    void StopSaveSnapshot();
    void StopContinueSnapshot();
    void KillAll();
  }
}
