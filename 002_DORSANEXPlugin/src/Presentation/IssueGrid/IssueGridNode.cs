using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Presentation.IssueGrid
{
  /// <summary>
  /// A row of the issues grid.
  /// </summary>
  public class IssueGridNode
  {
    public IssueGridNode(Issue issue)
    {
      Issue = issue;
    }

    public Issue Issue { get; }
  }
}
