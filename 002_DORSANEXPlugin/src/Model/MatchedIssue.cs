/*
 * Immutable issue record tagged with the session it was matched for. The second constructor takes
 * every field from an Issue.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// An issue together with the session whose suspicion it was matched from.
  /// </summary>
  public class MatchedIssue
  {
    public MatchedIssue(SessionId sessionId, IssueId issueId, IssueType type, StackTrace stackTrace, Occurrence occurrence)
    {
      SessionId = sessionId;
      IssueId = issueId;
      Type = type;
      StackTrace = stackTrace;
      Occurrence = occurrence;
    }

    /// <summary>
    /// The StackTrace and Occurrence objects are shared with the source issue, not copied.
    /// </summary>
    public MatchedIssue(SessionId sessionId, Issue issue)
      : this(sessionId, issue.IssueId, issue.Type, issue.StackTrace, issue.Occurrence)
    {
    }

    public SessionId SessionId { get; }
    public IssueId IssueId { get; }
    public IssueType Type { get; }
    public StackTrace StackTrace { get; }
    public Occurrence Occurrence { get; }
  }
}
