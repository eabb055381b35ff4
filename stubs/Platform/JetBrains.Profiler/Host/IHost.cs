// Stand-in for the native profiler's host (JetBrains.Profiler.Host.IHost): the process that launches and watches
// profiled programs and answers questions about the machine.
namespace JetBrains.Profiler.Host
{
  public interface IHost
  {
    /// <summary>The Windows Store packages installed on the host's machine.</summary>
    PackageInfo[] GetMetroPackages();
  }
}
