namespace JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure
{
  /// <summary>
  /// Commands every profiled process connected at ConnectionString to measure or stop.
  /// </summary>
  public interface IMeasureRemoteController
  {
  }
}
