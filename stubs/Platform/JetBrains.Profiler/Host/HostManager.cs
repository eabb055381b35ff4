// Stand-in for the native profiler's host manager (JetBrains.Profiler.Host.HostManager), the shell's instance of
// IHostManager. Plain.
namespace JetBrains.Profiler.Host
{
  public class HostManager : IHostManager
  {
  }
}
