using System.Collections.Generic;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.ProjectModel;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
  /// <summary>The profiler's settings of the open solution, kept while it is open.</summary>
  [SolutionComponent]
  public class IdeIntegrationSolutionSettingsProvider : IIdeIntegrationSolutionSettingsProvider
  {
    public IDataController<bool> FilterSnapshotsBySolution { get; } = DataProviders.Create(false);
  }

  /// <summary>
  /// The registered sessions that profiled a module of the solution: a session is the solution's when one of its
  /// modules is one of the solution's (<see cref="SetSolutionModules"/>).
  /// </summary>
  [SolutionComponent]
  public class SolutionSessionsProvider : ISolutionSessionsProvider
  {
    private readonly Lifetime myLifetime;
    private readonly ISessionCollection myAllSessions;
    private readonly ListEvents<SessionData> mySessions;
    private readonly SequentialLifetimes myModulesLifetimes;

    public SolutionSessionsProvider(Lifetime lifetime, ISessionCollection allSessions)
    {
      myLifetime = lifetime;
      myAllSessions = allSessions;
      mySessions = new ListEvents<SessionData>(lifetime, "SolutionSessions");
      myModulesLifetimes = new SequentialLifetimes(lifetime);
      SetSolutionModules(new string[0]);
    }

    public ICollectionEvents<SessionData> Sessions => mySessions;

    /// <summary>The names of the solution's modules (its projects' assemblies), without extension.</summary>
    public void SetSolutionModules(IEnumerable<string> moduleNames)
    {
      var names = new ModuleNames(moduleNames);
      mySessions.Clear();
      myAllSessions.Sessions.View(myModulesLifetimes.Next(), session =>
      {
        if (session.ContainsModuleFrom(names)) mySessions.Add(session);
      }, session => mySessions.Remove(session));
    }

    private sealed class ModuleNames : HashSet<string>, IReadOnlySet<string>
    {
      public ModuleNames(IEnumerable<string> names) : base(names, System.StringComparer.OrdinalIgnoreCase)
      {
      }
    }
  }
}
