/*
 * Exposes a non-null observable collection of actual issues, and a provider telling whether they
 * are Processing or Ready.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Interfaces.Services
{
  public interface IActualIssuesService
  {
    [NotNull]
    IReadonlyCollectionEvents<Issue> ActualIssues { get; }

    IDataProvider<ProcessingState> State { get; }
  }
}
