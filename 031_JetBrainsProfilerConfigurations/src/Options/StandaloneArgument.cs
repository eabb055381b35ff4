namespace JetBrains.Profiler.Windows.Argument
{
  /// <summary>
  /// The settings of a launched program's profile that the option tree binds to by name.
  /// </summary>
  public class StandaloneArgument
  {
    public bool ProfileChildProcesses { get; set; }
  }
}
