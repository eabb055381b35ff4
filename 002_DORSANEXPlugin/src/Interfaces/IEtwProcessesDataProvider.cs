/*
 * Exposes process start and stop signals, along with a parameterless StartProcessing method.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using JetBrains.Annotations;
using JetBrains.Report;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IEtwProcessesDataProvider
  {
    ISignal<ProcessStart> OnProcessStart { get; }
    ISignal<ProcessStop> OnProcessStop { get; }

    void StartProcessing();
  }
}
