/*
 * Exposes suspicions as a signal and reports its Processing or Ready state through an async
 * provider, in the same shape as IInspector.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace DORSANEX.Plugin.Interfaces
{
  public interface ISuspicionFilterService
  {
    ISignal<Suspicion> OnSuspicion { get; }
    IAsyncDataProvider<ProcessingState> ProcessingState { get; }
  }
}
