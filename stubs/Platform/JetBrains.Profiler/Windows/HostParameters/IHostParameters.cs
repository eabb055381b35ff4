// Stand-in for the native profiler's host parameters (JetBrains.Profiler.Windows.HostParameters.IHostParameters):
// which profiler host a configuration runs on. Plain marker.
namespace JetBrains.Profiler.Windows.HostParameters
{
  public interface IHostParameters
  {
  }
}
