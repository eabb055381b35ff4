/*
 * Feeds the issues grid: an observable node collection, a provider for the selected node, and a
 * controller for the selected model issue.
 */
using DORSANEX.Plugin.Model;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Presentation.IssueGrid
{
  public interface IIssuesGridPresenter
  {
    IReadonlyCollectionEvents<IssueGridNode> Issues { get; }
    
    IDataProvider<IssueGridNode> SelectedIssueProvider { get; }
    
    IDataController<Model.Issue> SelectedIssueController { get; }
  }
}
