/*
 * Tracks debuggee threads and the active one. The generic form maps backend threads to non-null
 * wrappers and hides the base members with typed versions.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugging.Client.Threads;

namespace Mono.Debugging.Backend.Threads
{
  public interface IThreadsManager
  {
    [CanBeNull]
    IThread ActiveThread { get; }

    /// <summary>
    /// Selects the active thread by id; the generic form adds selection by wrapper or by raw
    /// thread.
    /// </summary>
    void SetActiveThread(long id);

    [CanBeNull]
    IThread GetThreadById(long id);

    IReadOnlyList<IThread> Threads { get; }
  }

  public interface IThreadsManager<TThread> : IThreadsManager
  {
    [NotNull]
    IThread<TThread> GetThread(TThread thread);

    [CanBeNull]
    new IThread<TThread> GetThreadById(long id);

    new IReadOnlyList<IThread<TThread>> Threads { get; }

    [CanBeNull]
    new IThread<TThread> ActiveThread { get; }

    void SetActiveThread(IThread<TThread> thread);
    void SetActiveThread(TThread thread);
  }
}
