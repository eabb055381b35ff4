using JetBrains.Profiler.Configuration.Argument;

namespace JetBrains.Profiler.Windows.Argument
{
  /// <summary>
  /// The runtime that a started program runs on, as the profiler core tells them apart.
  /// </summary>
  public enum ClrEngine
  {
    Net,
    NetCore,
    Mono,
  }

  /// <summary>
  /// Which child processes of the profiled one are profiled too. Handed on whole; the core reads it.
  /// </summary>
  public class ScopeArgument
  {
  }

  /// <summary>
  /// The settings of a launched program's profile that the option tree binds to by name.
  /// </summary>
  public partial class StandaloneArgument : IArgument
  {
    public bool ProfileChildProcesses { get; set; }
    public ScopeArgument Scope { get; set; }
    public ClrEngine ClrEngine { get; set; }
    public string FileName { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public bool CreateNoWindow { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }

  /// <summary>
  /// A .NET program to start under the profiler.
  /// </summary>
  public partial class CoreClrArgument : IArgument
  {
    public bool ProfileChildProcesses { get; set; }
    public ScopeArgument Scope { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }

  /// <summary>
  /// A Mono program to start under the profiler.
  /// </summary>
  public partial class MonoArgument : IArgument
  {
    public bool ProfileChildProcesses { get; set; }
    public ScopeArgument Scope { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }

  /// <summary>
  /// A Unity editor or player to profile.
  /// </summary>
  public partial class UnityArgument : IArgument
  {
    public bool ProfileChildProcesses { get; set; }
    public ScopeArgument Scope { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }

  /// <summary>
  /// An installed Windows Store (Metro) application, by its package; its application id is looked up for the editor.
  /// </summary>
  public class MetroArgument : IArgument
  {
    public string PackageFullName { get; set; }
    public string AppUserModelId { get; set; }

    public IArgument Clone() => (IArgument) MemberwiseClone();
  }
}
