/*
 * Maps a given profile configuration to the configuration that is returned.
 */
using JetBrains.Profiler.Configuration;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface IPerformElevation
  {
    ProfileConfiguration IfNecessary(ProfileConfiguration config);
  }
}
