/*
 * Same shape as IInspection: a suspicion signal plus a processing state that is either Processing
 * or Ready.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IInspector
  {
    ISignal<Suspicion> OnSuspicion { get; }
    IAsyncDataProvider<ProcessingState> ProcessingState { get; }
  }
}
