// Stand-in for the native profiler's host manager (JetBrains.Profiler.Host.IHostManager): the shell component that
// starts profiler hosts. Plain marker.
namespace JetBrains.Profiler.Host
{
  public interface IHostManager
  {
  }
}
