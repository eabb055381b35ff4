/*
 * Reports matched issues on two signals, one for existing issues and one for new ones, along with
 * a processing state.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces.Services
{
  public interface ISuspicionMatcherService
  {
    ISignal<MatchedIssue> OnExistingIssue { get; }
    ISignal<MatchedIssue> OnNewIssue { get; }
    
    IDataProvider<ProcessingState> SuspicionsMatcherServiceState { get; }
  }
}
