/*
 * Holds the active issues together with a processing state; Reanalyze is the only operation it
 * offers.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces.Services
{
  public interface ICodebaseFilterService
  {
    IReadonlyCollectionEvents<Issue> ActiveIssues { get; }
    IDataProvider<ProcessingState> State { get; }
    
    void Reanalyze();
  }
}
