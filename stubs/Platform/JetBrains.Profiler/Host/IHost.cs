// Stand-in for the native profiler's host (JetBrains.Profiler.Host.IHost): the process that launches and watches
// profiled programs and answers questions about the machine.
namespace JetBrains.Profiler.Host
{
  public interface IHost
  {
    /// <summary>The Windows Store packages installed on the host's machine.</summary>
    PackageInfo[] GetMetroPackages();

    /// <summary>Starts profiling with the configuration given as XML.</summary>
    IHostProfile StartProfile(string configurationXml);

    /// <summary>The running processes with a runtime the profiler can attach to.</summary>
    System.Collections.Generic.IEnumerable<ProcessToAttach> GetProcessesToAttach();
  }
}
