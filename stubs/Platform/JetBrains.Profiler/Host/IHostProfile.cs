// Stand-in for the native profiler's host (JetBrains.Profiler.Host.IHostProfile): one profiling the host runs, started
// from the configuration's XML. Plain: no profiler core connects here; the profiling keeps its configuration.
namespace JetBrains.Profiler.Host
{
  public interface IHostProfile
  {
    string ConfigurationXml { get; }

    /// <summary>Ends the profiled processes.</summary>
    void Kill();
  }
}
