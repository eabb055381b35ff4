/*
 * An inspection emits suspicions through a signal and reports through an async data provider
 * whether it is Processing or Ready.
 */
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  public interface IInspection
  {
    ISignal<Suspicion> OnSuspicion { get; }
    IAsyncDataProvider<ProcessingState> ProcessingState { get; }
  }
}
