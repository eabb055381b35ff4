using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model
{
  /// <summary>
  /// Sees each test runner agent that connects before the run that waits for it does: a listener may claim the agent
  /// by its id (a runner started ahead of its run) and later continue a run with it.
  /// </summary>
  [SolutionComponent]
  public class TaskRunnerAgentEventsListenerInterceptor
  {
    private readonly List<Func<string, IRemoteChannel, bool>> myListeners = new List<Func<string, IRemoteChannel, bool>>();

    public TaskRunnerAgentEventsListenerInterceptor(Lifetime lifetime)
    {
      RunContinued = new Signal<Pair<string, IRemoteChannel>>(lifetime, "TaskRunnerAgentEventsListenerInterceptor.RunContinued");
    }

    /// <summary>
    /// Fires with a run and the agent it goes on with.
    /// </summary>
    public ISignal<Pair<string, IRemoteChannel>> RunContinued { get; }

    /// <summary>
    /// The listener is asked about each agent that connects while the lifetime lives; true claims the agent.
    /// </summary>
    public void AddListener(Lifetime lifetime, Func<string, IRemoteChannel, bool> listener) =>
      lifetime.Bracket(() => { lock (myListeners) myListeners.Add(listener); }, () => { lock (myListeners) myListeners.Remove(listener); });

    /// <summary>
    /// Called when an agent connects; false when no listener claims it, so it goes to the run waiting for it.
    /// </summary>
    public bool OnAgentConnected(string agentId, IRemoteChannel channel)
    {
      Func<string, IRemoteChannel, bool>[] listeners;
      lock (myListeners) listeners = myListeners.ToArray();
      foreach (var listener in listeners)
        if (listener(agentId, channel))
          return true;
      return false;
    }

    public void ContinueRun(string runId, IRemoteChannel channel) => RunContinued.Fire(Pair.Of(runId, channel));
  }
}
