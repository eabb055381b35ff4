/*
 * An immutable struct for an issue: its type, its hash, and the ids of its latest occurrence and
 * stack trace; an update builds a new value.
 */
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal
{
  public struct Issue
  {
    public Issue(IssueType type, OccurrenceId lastOccurrenceId, StackTraceId stacktraceId, Hash hash)
    {
      Type = type;
      LastOccurrenceId = lastOccurrenceId;
      StacktraceId = stacktraceId;
      Hash = hash;
    }

    public IssueType Type { get; }
    public OccurrenceId LastOccurrenceId { get; }
    public StackTraceId StacktraceId { get; }
    public Hash Hash { get; }
  }
}
