using System;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Interfaces
{
  /// <summary>
  /// The object represent a profiling session.
  /// That is a process, its children, pdb files, timings
  /// </summary>
  public interface ISession
  {
    /// <summary>
    /// Call Start before Detach; EvSessionFinished fires when the session ends either way.
    /// </summary>
    void Start();
    void Detach();

    ISessionModules Modules { get; }
    ISignal<Suspicion> OnSuspicion { get; }
    
    event Action EvSessionFinished;
    
    SessionId Id { get; }
  }
}
