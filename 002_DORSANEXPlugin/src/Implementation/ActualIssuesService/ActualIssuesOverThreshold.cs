/*
 * Keeps a filtered view of the wrapped service's actual issues: only issues whose total amount
 * exceeds the threshold for their type. Each time the threshold map is delivered, the wrapped
 * service's add/remove stream is advised under the lifetime that comes with that value. Each added
 * issue is tested against that map, and each removal drops entries by IssueId. Processing state is
 * passed straight through from the wrapped service.
 */
using System;
using DORSANEX.Plugin.Implementation.Core;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Presentation;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public class ActualIssuesOverThreshold : IActualIssuesService
  {
    private readonly ActualIssuesService             myActualIssuesService;
    /// <summary>
    /// Holds only issues that passed the threshold test; it is filled and emptied solely by the
    /// add/remove handler below.
    /// </summary>
    private readonly ListEvents<Issue> myIssuesOverThreshold;

    public ActualIssuesOverThreshold(Lifetime lifetime, ActualIssuesService actualIssuesService,
      IPresentingRelevanceThreshold presentingRelevanceThreshold)
    {
      myActualIssuesService = actualIssuesService;

      myIssuesOverThreshold = new ListEvents<Issue>("issuesOverThreshold");

      presentingRelevanceThreshold
        .AllocationTotalAmountThresholds
        .SubscribeWithLifetimeSafe(
          lifetime,
          (queryLifetime, thresholds) => actualIssuesService
            .ActualIssues
            .AddRemove
            .Advise(
              queryLifetime, args =>
              {
                var issue = args.Value;
                switch (args.Action)
                {
                  case AddRemove.Add:
                  {
                    var occurrence = issue.Occurrence;
                    // The comparison is strict, so an issue must exceed its type's threshold. For
                    // example, with a threshold of 1000, an amount of 1000 is not listed and 1001
                    // is.
                    if (occurrence.TotalAmount > thresholds[issue.Type])
                      myIssuesOverThreshold.Add(issue);
                    break;
                  }
                  case AddRemove.Remove:
                    // Matches by IssueId rather than by instance, and removes every match. An
                    // issue that never passed the threshold matches nothing here.
                    myIssuesOverThreshold.RemoveAll(i => i.IssueId == issue.IssueId);
                    break;
                  default:
                    // Any action other than Add or Remove ends the handler with an exception.
                    throw new ArgumentOutOfRangeException();
                }
              })
        );
    }

    public IReadonlyCollectionEvents<Issue> ActualIssues
    {
      get { return myIssuesOverThreshold; }
    }

    public IDataProvider<ProcessingState> State
    {
      get { return myActualIssuesService.State; }
    }
  }
}
