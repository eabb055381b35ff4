/*
 * Keeps an index from each sequence point to the set of active issues whose stack traces pass
 * through it. The index is updated from the add and remove events of the codebase filter service's
 * ActiveIssues for as long as the given lifetime lasts. It holds only points that have at least
 * one issue.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation
{
  public class SequencePointAggregator
  {
    public DictionaryEvents<SequencePoint, HashSet<Issue>> SequencePointToIssues { get; }
    private readonly ILogger myLogger = Logger.GetLogger<SequencePointAggregator>();
    
    public SequencePointAggregator(Lifetime lifetime,
      ICodebaseFilterService codebaseFilterService)
    {
      // Keys use SequencePoint.IdComparer, so two SequencePoint objects with the same id share one
      // entry.
      SequencePointToIssues = new DictionaryEvents<SequencePoint, HashSet<Issue>>(lifetime,
        new PropertyId<KeyValuePair<SequencePoint, HashSet<Issue>>>("SequencePointAggregator"),
        new Dictionary<SequencePoint, HashSet<Issue>>(SequencePoint.IdComparer), false, true, null);
      codebaseFilterService.ActiveIssues.AddRemove.Advise(lifetime, args =>
      {
        var issue = args.Value;
        myLogger.Trace("Advise {0}, Ack {1}, IssueId: {2}", args.Action, args.IsAcknowledging, args.Value?.IssueId);
        // Null frames and frames without a sequence point are skipped. Events that are neither
        // adding nor removing change nothing.
        foreach (var stackFrame in issue.StackTrace.StackFrames.WhereNotNull())
        {
          if (stackFrame.SequencePoint == null)
            continue;
          if (args.IsAdding)
          {
            // The set uses Issue.IdComparer. An issue whose trace hits the same point in several
            // frames is therefore stored once for that point.
            var issueSet = SequencePointToIssues.GetOrCreateValue(stackFrame.SequencePoint, () => new HashSet<Issue>(Issue.IdComparer));
            issueSet.Add(issue);
          }
          else if (args.IsRemoving)
          {
            HashSet<Issue> issueSet = SequencePointToIssues.GetValueSafe(stackFrame.SequencePoint);
            if (issueSet != null)
            {
              issueSet.Remove(issue);
              // An emptied set is dropped, so a point with no issues leaves the dictionary instead
              // of keeping an empty entry.
              if (issueSet.Count == 0)
                SequencePointToIssues.Remove(stackFrame.SequencePoint);
            }
          }
        }
      });
    }
  }
}
