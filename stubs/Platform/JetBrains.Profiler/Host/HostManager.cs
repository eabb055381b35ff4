// Stand-in for the native profiler's host manager (JetBrains.Profiler.Host.HostManager), the shell's instance of
// IHostManager. Plain.
namespace JetBrains.Profiler.Host
{
  public class HostManager : IHostManager
  {
    private readonly System.Collections.Generic.List<IHostProfile> myStartedProfiles = new System.Collections.Generic.List<IHostProfile>();

    /// <summary>The profilings its hosts started, in order.</summary>
    public System.Collections.Generic.IReadOnlyList<IHostProfile> StartedProfiles
    {
      get
      {
        lock (myStartedProfiles) return myStartedProfiles.ToArray();
      }
    }

    internal void Started(IHostProfile profile)
    {
      lock (myStartedProfiles) myStartedProfiles.Add(profile);
    }
  }
}
