/*
 * Watches the child processes of a given pid for as long as a lifetime lasts, calling back for
 * each child and when the subscription finishes.
 */
using System;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IChildProcessesMonitor
  {
    void StartChildProcessesMonitoring(int processId, Lifetime lifetime, Action<MonitoringProcessInfo> onChildProcess, Action onSubscriptionFinished);
  }
}
