namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>
  /// One profiling session with its snapshots, as the contracts hand it on.
  /// </summary>
  public partial class SessionData
  {
  }

  /// <summary>
  /// One snapshot of a session.
  /// </summary>
  public partial class Artefact
  {
  }

  /// <summary>
  /// The configuration a session was started with.
  /// </summary>
  public partial class SessionConfiguration
  {
  }

  /// <summary>
  /// Writes the session XML (see <see cref="SessionXmlNodeConstants"/>).
  /// </summary>
  public class SessionXmlWriter
  {
  }

  /// <summary>
  /// The UI components that <see cref="IUIComponentsBuilder"/> builds.
  /// </summary>
  public partial class UIComponents
  {
  }
}
