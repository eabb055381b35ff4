/*
 * Exposes an optional session XML writer and names the Session, Modules and Module elements for
 * session XML.
 */
using JetBrains.Application.Components;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface ISessionXmlWrapper
  {
    Optional<SessionXmlWriter> Writer { get; }
  }

  public static class SessionXmlNodeConstants
  {
    public const string Modules = "Modules";
    public const string Module = "Module";
    public const string Session = "Session";
  }
}
