using JetBrains.DataFlow;
using JetBrains.Profiler.ProfilingSessions.Sessions;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>The saved sessions of the open solution's programs.</summary>
  public interface ISolutionSessionsProvider
  {
    ICollectionEvents<SessionData> Sessions { get; }
  }
}
