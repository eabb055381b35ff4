// Stand-in for the native profiler's host start (JetBrains.Profiler.Host.HostUtil): a local host lives for the given
// lifetime. Plain: no native host process is started; Windows Store packages exist only on Windows, and reading them
// needs the native host, so the local host here knows of none.
using JetBrains.Lifetimes;
using JetBrains.Profiler.Windows.HostParameters;

namespace JetBrains.Profiler.Host
{
  public static class HostUtil
  {
    public static IHost CreateHost(IHostParameters parameters, Lifetime lifetime, IHostManager hostManager) => new LocalHost();

    private sealed class LocalHost : IHost
    {
      public PackageInfo[] GetMetroPackages() => new PackageInfo[0];
    }
  }
}
