// Stand-in for the native profiler's host parameters (JetBrains.Profiler.Windows.HostParameters.LocalHostParameters):
// the profiler host on this machine. Plain.
namespace JetBrains.Profiler.Windows.HostParameters
{
  public class LocalHostParameters : IHostParameters
  {
  }
}
