/*
 * Immutable view of one issue. IdComparer lets sets and dictionaries treat issues with equal ids
 * as the same, whatever their other fields.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// An issue as shown: its type, stack and its latest occurrence.
  /// </summary>
  public class Issue
  {
    public static readonly IEqualityComparer<Issue> IdComparer = new IssueIdComparer();

    public Issue(IssueId issueId, IssueType type, Occurrence occurrence, StackTrace stackTrace)
    {
      IssueId = issueId;
      Type = type;
      Occurrence = occurrence;
      StackTrace = stackTrace;
    }

    public IssueId IssueId { get; }
    public IssueType Type { get; }
    public Occurrence Occurrence { get; }
    public StackTrace StackTrace { get; }

    public override string ToString() => $"Issue {IssueId} {Type}: {Occurrence.AllocatedTypeName} {Occurrence.TotalAmount} B";

    private sealed class IssueIdComparer : IEqualityComparer<Issue>
    {
      /// <summary>
      /// Two null issues compare equal because both lifted ids are null. A null issue never equals
      /// a non-null one.
      /// </summary>
      public bool Equals(Issue x, Issue y) => x?.IssueId == y?.IssueId;
      public int GetHashCode(Issue obj) => obj.IssueId.GetHashCode();
    }
  }
}
