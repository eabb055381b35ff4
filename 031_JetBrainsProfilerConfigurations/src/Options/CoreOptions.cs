namespace JetBrains.Profiler.Configuration.Options
{
  /// <summary>
  /// How profiling is started and stopped. The option editor names manual control Manual and API control
  /// ApiControl; the unit-testing parts name the same kinds None and Thread.
  /// </summary>
  public enum ControlKind
  {
    None = 0,
    Manual = None,
    Thread,
    ApiControl = Thread,
    Process,
    OtherProcess,
    Profile,
  }

  /// <summary>
  /// The options of the profiler core that the option tree binds to by name.
  /// </summary>
  public class CoreOptions
  {
    public ControlKind ControlKind { get; set; }
    public string RemoteEndPoint { get; set; }
  }
}
