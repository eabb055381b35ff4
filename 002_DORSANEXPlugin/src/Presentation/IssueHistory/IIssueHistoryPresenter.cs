/*
 * Presents one issue's history: its type, a location string and observable history nodes.
 */
using DORSANEX.Plugin.Model;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Presentation.IssueHistory
{
  public interface IIssueHistoryPresenter
  {
    IssueType Type { get; }
    string Location { get; }

    IReadonlyCollectionEvents<IssueHistoryNode> Issues { get; }
  }
}
