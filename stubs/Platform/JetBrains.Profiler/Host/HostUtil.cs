// Stand-in for the native profiler's host start (JetBrains.Profiler.Host.HostUtil): a local host lives for the given
// lifetime. Plain: no native host process is started; Windows Store packages exist only on Windows, and reading them
// needs the native host, so the local host here knows of none.
using JetBrains.Lifetimes;
using JetBrains.Profiler.Windows.HostParameters;

namespace JetBrains.Profiler.Host
{
  public static class HostUtil
  {
    public static IHost CreateHost(IHostParameters parameters, Lifetime lifetime, IHostManager hostManager) => new LocalHost(hostManager as HostManager);

    private sealed class LocalHost : IHost
    {
      private readonly HostManager myHostManager;

      public LocalHost(HostManager hostManager)
      {
        myHostManager = hostManager;
      }

      public PackageInfo[] GetMetroPackages() => new PackageInfo[0];

      /// <summary>Finding a process's runtimes needs the native host; the local host here finds none.</summary>
      public System.Collections.Generic.IEnumerable<ProcessToAttach> GetProcessesToAttach() => new ProcessToAttach[0];

      public IHostProfile StartProfile(string configurationXml)
      {
        var profile = new LocalProfile(configurationXml);
        myHostManager?.Started(profile);
        return profile;
      }
    }

    private sealed class LocalProfile : IHostProfile
    {
      public LocalProfile(string configurationXml)
      {
        ConfigurationXml = configurationXml;
      }

      public string ConfigurationXml { get; }
      public void Kill()
      {
      }
    }
  }
}
