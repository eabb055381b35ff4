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
  /// How the profiler core of a configuration is controlled.
  /// </summary>
  public interface ICoreOptions
  {
    ControlKind ControlKind { get; set; }

    /// <summary>Where the controlling process listens, for <see cref="Options.ControlKind.OtherProcess"/>.</summary>
    string RemoteEndPoint { get; set; }

    ICoreOptions Clone();
  }

  /// <summary>
  /// The options of the profiler core that the option tree binds to by name.
  /// </summary>
  public class CoreOptions : ICoreOptions
  {
    public ControlKind ControlKind { get; set; }
    public string RemoteEndPoint { get; set; }

    /// <summary>Set in the profiled process's environment besides what it inherits.</summary>
    public JetBrains.Profiler.Windows.KeyValueItem[] AdditionalEnvironmentVariables { get; set; }

    /// <summary>Another profiler that the core loads after itself into the profiled process.</summary>
    public System.Guid? ChainProfiler { get; set; }

    public ICoreOptions Clone() => (ICoreOptions) MemberwiseClone();
  }
}
