using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.Configuration.Info;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Options;

namespace JetBrains.Profiler.Configuration
{
  /// <summary>
  /// One profiling configuration, as the sessions and the configuration editor hand it on.
  /// </summary>
  public class ProfileConfiguration
  {
    /// <summary>Where the profiler's host runs.</summary>
    public IHostParameters HostParameters { get; set; }

    /// <summary>What is measured: a performance or timeline profile and its settings.</summary>
    public IInfo Info { get; set; }

    /// <summary>What is profiled: the program to start or the process to attach to; null while the IDE sets it later.</summary>
    public IArgument Argument { get; set; }

    public ICoreOptions CoreOptions { get; set; }

    public HostOptions HostOptions { get; set; }

    /// <summary>
    /// A copy whose info, argument and options are copies too, so changing it leaves this configuration as it is.
    /// </summary>
    public ProfileConfiguration Clone()
    {
      return new ProfileConfiguration
      {
        HostParameters = HostParameters,
        Info = Info?.Clone(),
        Argument = Argument?.Clone(),
        CoreOptions = CoreOptions?.Clone(),
        HostOptions = HostOptions?.Clone(),
      };
    }
  }
}

namespace JetBrains.Profiler.Configuration.Argument
{
  /// <summary>
  /// What a configuration profiles.
  /// </summary>
  public interface IArgument
  {
    IArgument Clone();
  }
}

namespace JetBrains.Profiler.Configuration.Info
{
  /// <summary>
  /// The kind of profile a configuration takes and its settings.
  /// </summary>
  public interface IInfo
  {
    IInfo Clone();
  }
}
