using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Presentation.IssueHistory
{
  /// <summary>
  /// A row of an issue's history: one of its occurrences.
  /// </summary>
  public class IssueHistoryNode
  {
    public IssueHistoryNode(Occurrence occurrence)
    {
      Occurrence = occurrence;
    }

    public Occurrence Occurrence { get; }
  }
}
