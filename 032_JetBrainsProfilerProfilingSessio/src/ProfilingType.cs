/*
 * Chooses between two profiling kinds, stored in one byte.
 */
namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public enum ProfilingType : byte
  {
    /// <summary>
    /// Performance is zero, so a default ProfilingType value is Performance.
    /// </summary>
    Performance = 0,
    Timeline = 0x01,
  }
}
