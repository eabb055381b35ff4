/*
 * Maintains an observable list of active issues that mirrors IActualIssuesService, except for
 * issues suppressed by a SuppressMessage attribute with the DORSANEX category on a member in the
 * issue's user-code stack. Add and remove events go into a queue, and a one-second grouping event
 * batches them. Each batch waits for documents to be committed, then an interruptable read
 * activity drains the queue and restarts itself if cancelled. Stack-frame methods are resolved to
 * declared elements through caches keyed by method id. Reanalyze replaces the subscription
 * lifetime, clears the list on the main thread and subscribes again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Implementation.Highlightings;
using DORSANEX.Plugin.Implementation.Util;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Metadata.Navigation;
using JetBrains.Common.Util.Navigation;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Dal.Timeline.NewMetadata.Navigation;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Intentions.CSharp.DisableWarning;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Caches;
using JetBrains.ReSharper.Psi.Pointers;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation
{
  [UsedImplicitly]
  public class CodebaseFilterService : ICodebaseFilterService
  {
    /// <summary>
    /// Only the short name of this attribute is used for the quick member lookup; the full name is
    /// used when reading attribute instances.
    /// </summary>
    public static readonly IClrTypeName SuppressMessageAttribute = DisableBySuppressMessageHelper.SuppressMessageAttributeFqn;
    /// <summary>
    /// The first positional argument of the attribute must equal this string exactly, by ordinal
    /// comparison, or the attribute is ignored.
    /// </summary>
    public static readonly string DorsanexCategory = "ReSharper.DORSANEX";

    [NotNull] private readonly IActualIssuesService myActualIssuesService;
    private readonly ILogger myLogger = Logger.GetLogger<CodebaseFilterService>();
    /// <summary>
    /// Written from the read-activity thread; consumers see it only through State, which is
    /// switched to the main thread.
    /// </summary>
    private readonly IAsyncDataController<ProcessingState> myProcessingState = DataProviders.CreateAsync(ProcessingState.Ready);
    /// <summary>
    /// Mutated only inside main-thread callbacks (StartMainRead or ExecuteOrQueue), never directly
    /// from the read activity.
    /// </summary>
    private readonly ListEvents<Issue> myActiveIssues;
    /// <summary>
    /// Both caches compare methods by method id, so repeated frames of the same method share one
    /// entry; Reanalyze does not clear them.
    /// </summary>
    private readonly ConcurrentDictionary<Method, NavigationInfoContainer> myMethodToNavigationInfo = new ConcurrentDictionary<Method, NavigationInfoContainer>(Method.ByMethodIdComparer);
    /// <summary>
    /// A null value records a failed lookup; GetDeclaredElement retries it on the next access
    /// instead of keeping the failure.
    /// </summary>
    private readonly ConcurrentDictionary<Method, IDeclaredElementPointer<IDeclaredElement>?> myMethodToDeclaredElement = new ConcurrentDictionary<Method, IDeclaredElementPointer<IDeclaredElement>?>(Method.ByMethodIdComparer);

    private readonly IShellLocks myLocks;
    /// <summary>
    /// Each Next() call terminates the previous lifetime, which tears down the old subscription,
    /// grouping event and pending activity.
    /// </summary>
    private readonly SequentialLifetimes myLifetimeRow;
    private readonly ISolution mySolution;
    private readonly AsyncCommitService myAsyncCommitService;
    private readonly IModuleReferenceResolveContext myModuleReferenceResolveContext;

    public CodebaseFilterService(
      Lifetime lifetime,
      [NotNull] IActualIssuesService actualIssuesService,
      IShellLocks locks,
      ISolution solution,
      AsyncCommitService asyncCommitService)
    {
      myActiveIssues = new ListEvents<Issue>(lifetime, nameof(CodebaseFilterService));

      myActualIssuesService = actualIssuesService;
      myLocks = locks;
      mySolution = solution;
      myAsyncCommitService = asyncCommitService;

      State = myProcessingState.SwitchToMainThread();
      myLifetimeRow = new SequentialLifetimes(lifetime.CreateNested().Lifetime);
      myModuleReferenceResolveContext = UniversalModuleReferenceContext.Instance;
      // The first subscription uses the first lifetime in the row; Reanalyze takes later ones.
      Resubscribe(myLifetimeRow.Next());
    }

    private void Resubscribe(Lifetime lifetime)
    {
      myLogger.Trace(nameof(Resubscribe));

      // Bursts of FireIncoming calls are coalesced into Outgoing notifications after a one-second
      // delay, so many events cost one commit wait and one read pass.
      var groupingEvent = new FreeThreadedGroupingEvent(
        lifetime, myLocks.Tasks, default(GroupingEventProlongation), TimeSpan.FromSeconds(1));

      // Each subscription has its own queue, which its closures capture, so events left from a
      // replaced subscription are not mixed into the new one.
      ConcurrentQueue<(AddRemove aar, Issue issue)> eventsToProcess = new ConcurrentQueue<(AddRemove aar, Issue issue)>();
      myActualIssuesService.ActualIssues.AddRemove.Advise(lifetime, args =>
      {
        myLogger.Trace($"Advise {args.Action}, Ack: {args.IsAcknowledging}, IssueId: {args.Value?.IssueId}");

        eventsToProcess.Enqueue((args.Action, args.Value));
        groupingEvent.FireIncoming();
      });
      groupingEvent.Outgoing.Advise(lifetime, _ =>
      {
        myLogger.Trace($"{nameof(groupingEvent)}.{nameof(groupingEvent.Outgoing)} {nameof(eventsToProcess)}:{eventsToProcess.Count}");

        WaitForCommitAndStartReadActivity(lifetime, eventsToProcess);
      });
      // Triggers one pass straight after subscribing, without waiting for an incoming event.
      groupingEvent.FireOutgoing();
    }

    private void WaitForCommitAndStartReadActivity(Lifetime lifetime, ConcurrentQueue<(AddRemove aar, Issue issue)> eventsToProcess)
    {
      // The callback runs after a document commit; its lifetime ends when the commit client
      // retries or the outer lifetime ends.
      new RetryingAsyncCommitClient(
        commitClientLt =>
        {
          // The activity is interrupted once the commit client's lifetime is no longer alive.
          var interruptableReadActivity = new InterruptableReadActivityThe(commitClientLt, myLocks, () => commitClientLt.IsNotAlive)
          {
            FuncRun = () =>
            {
              //Check that Psi is stable, based on the committed documents set and their versions.
              mySolution.GetPsiServices().Files.AssertAllDocumentAreCommitted();

              // The state stays Processing until the queue is found empty, which sets it to Ready.
              myProcessingState.Value = ProcessingState.Processing;
              myLogger.Verbose($"{nameof(myProcessingState)}: {myProcessingState.Value}, {nameof(eventsToProcess)}: {eventsToProcess.Count}");

              //NOTE It should be super quick, cuz it runs under Read Lock.
              var memberNamesWithIgnoreAttribute = mySolution.GetMembersByAttributeName(SuppressMessageAttribute.ShortName).AsSet();

              // Events are only peeked here and dequeued after processing, so an interruption
              // mid-event leaves it queued and the restarted activity handles it again rather than
              // losing it. One activity drains the queue at a time.
              lock (eventsToProcess)
              {
                // For example, with three queued events and an interruption during the second one,
                // the first is dequeued, the second remains at the head, and the restarted
                // activity begins with it.
                while (true)
                {
                  // Throws when the activity is interrupted; the event currently at the head has
                  // not been dequeued yet.
                  InterruptableActivityCookie.CheckAndThrow();

                  if (!eventsToProcess.TryPeek(out var nextEvent))
                  {
                    myProcessingState.Value = ProcessingState.Ready;
                    myLogger.Verbose($"{nameof(myProcessingState)}: {myProcessingState.Value}");
                    myLogger.Info($"{nameof(myMethodToDeclaredElement)}.Count: {myMethodToDeclaredElement.Count}");
                    return;
                  }

                  ProcessIssueEvent(commitClientLt, nextEvent, memberNamesWithIgnoreAttribute);

                  // Removed only after ProcessIssueEvent returns, so a throw inside processing
                  // leaves the event at the head of the queue.
                  eventsToProcess.TryDequeue(out _);
                }
              }
            },

            FuncCancelled = () =>
            {
              // Restarts from the commit wait with the subscription lifetime and the same queue,
              // so unprocessed events survive the cancellation.
              WaitForCommitAndStartReadActivity(lifetime, eventsToProcess);
            }
          };

          // Ties the activity to commitClientLt; FuncRun and FuncCancelled above define both
          // outcomes.
          interruptableReadActivity.DoStart();
        },
        lifetime,
        myAsyncCommitService).Run();
    }

    private void ProcessIssueEvent(Lifetime lifetime, (AddRemove aar, Issue issue) nextEvent, ISet<string> memberNamesWithIgnoreAttribute)
    {
      // Each entry holds the action and the issue exactly as the add/remove event delivered them.
      var (aar, issue) = nextEvent;

      myLogger.Trace($"{nameof(ProcessIssueEvent)} {aar} IssueId: {issue.IssueId}");

      switch (aar)
      {
        case AddRemove.Add:

          myLogger.Trace($"{nameof(memberNamesWithIgnoreAttribute)}.Count: {memberNamesWithIgnoreAttribute.Count}");

          // If no member in the solution carries a SuppressMessage attribute, no issue can be
          // suppressed, so frame resolution is skipped.
          if (memberNamesWithIgnoreAttribute.Count == 0)
          {
            // The list update is marshalled to the main thread and is not awaited.
            lifetime.StartMainRead(() => myActiveIssues.Add(issue)).NoAwait();
            return;
          }

          bool isSuppressed = IssueIsSuppressed(issue, memberNamesWithIgnoreAttribute);
          myLogger.Trace($"{nameof(IssueIsSuppressed)}: {isSuppressed}, IssueId: {issue.IssueId}");

          // Suppressed issues are never added, so later removals of them find nothing to remove.
          if (isSuppressed) break;

          lifetime.StartMainRead(() => myActiveIssues.Add(issue)).NoAwait();
          break;
        case AddRemove.Remove:

          // Removal goes by IssueId, so every list entry with that id is removed.
          lifetime.StartMainRead(() => myActiveIssues.RemoveAll(i => i.IssueId == issue.IssueId)).NoAwait();

          break;
        // Any other action value is rejected with an exception.
        default: throw new ArgumentOutOfRangeException();
      }
    }

    private bool IssueIsSuppressed(Issue issue, ISet<string> memberNamesWithIgnoreAttribute)
    {
      // Null frames and frames outside user code are skipped; the first matching frame suppresses
      // the issue.
      foreach (var stackFrame in issue.StackTrace.StackFrames.Where(sf => sf != null && sf.IsUserCode))
      {
        // The names come from short member names, so same-named members in other types also pass
        // this cheap check; resolving the declared element narrows it. Constructor frames bypass
        // the name check and are always resolved.
        if (IsConstructorFrame(stackFrame.Method.NameParts.Name) || memberNamesWithIgnoreAttribute.Contains(stackFrame.Method.NameParts.Name))
        {
          Method method = stackFrame.Method;
          IDeclaredElement? declaredElement = GetDeclaredElement(method);
          // A frame whose method cannot be resolved to a single attribute owner does not suppress.
          if (declaredElement is IAttributesOwner attributesOwner)
          {
            using (CompilationContextCookie.GetOrCreate(myModuleReferenceResolveContext))
            {
              // AttributesSource.Self limits the search to attributes declared on this element
              // itself.
              foreach (var attribute in attributesOwner.GetAttributeInstances(SuppressMessageAttribute, AttributesSource.Self))
              {
                if (SuppressedByAttributeFilter(issue, attribute))
                {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    private static bool SuppressedByAttributeFilter(Issue issue, IAttributeInstance attribute)
    {
      // Position 0 is the category and position 1 the check id; a non-constant value in either
      // makes the attribute non-suppressing.
      var category = attribute.PositionParameter(0);
      if (!category.IsConstant) return false;
      var categoryValue = category.ConstantValue;
      if (!categoryValue.IsString() || (string) categoryValue.Value != DorsanexCategory) return false;

      var checkId = attribute.PositionParameter(1);
      if (!checkId.IsConstant) return false;
      var checkIdValue = checkId.ConstantValue;
      // The check id must start with "DORSANEX", such as "DORSANEX0001:..." ; anything else under the DORSANEX
      // category is ignored.
      if (!checkIdValue.IsString() || checkIdValue.Value == null || !((string) checkIdValue.Value).StartsWith("DORSANEX")) return false;
      string checkIdValueString = (string) checkIdValue.Value;

      // A missing or non-string MessageId gives null, which applies no message filtering.
      AttributeValue attributeValue = attribute.NamedParameter("MessageId");
      ConstantValue? constant = attributeValue.IsConstant ? attributeValue.ConstantValue : null;
      string messageId = constant is { } && constant.IsString() ? (string) constant.Value : null;

      return SuppressedByAttributeFilter(issue, checkIdValueString, messageId);
    }

    /// <summary>
    /// Public and static so callers can test a check id and message id without an attribute
    /// instance.
    /// </summary>
    public static bool SuppressedByAttributeFilter(Issue issue, string checkId, string? messageId)
    {
      // Text after the first colon is ignored, so "DORSANEX0003: large allocation" resolves to
      // inspection id "DORSANEX0003".
      int firstSuffixIndex = checkId.IndexOf(":", StringComparison.InvariantCulture);
      // Without a colon the whole string is used; "DORSANEX0003" stays "DORSANEX0003".
      int lastIndex = firstSuffixIndex >= 0 ? firstSuffixIndex : checkId.Length;

      string inspectionId = checkId.Substring(0, lastIndex);

      // Searches the whole inspection tree; an unknown id suppresses nothing.
      var node = Inspections.TraverseTree(Inspections.All).FirstOrDefault(n => n.Key == inspectionId);
      if (node == null) return false;

      // Gathers issue types from the matched node's subtree, so a group id covers every issue type
      // mapped below it; keys with no mapped issue type are skipped.
      var suppressedIssueTypes = Inspections
        .TraverseTree(node)
        .Select(n => Inspections.IssueTypeToKey.TryGetLeftByRight(n.Key, out var issueType) ? issueType : (IssueType?) null)
        .WhereNotNull()
        .Select(it => it.Value)
        .ToArray();

      // Both conditions must hold: the issue type is covered, and the MessageId filters pass.
      return SuppressedByCheckIdFilter(issue, suppressedIssueTypes) && SuppressedByMessageIdFilter(issue, messageId);
    }

    private static bool SuppressedByMessageIdFilter(Issue issue, string? messageId)
    {
      // Without a MessageId, the check id alone decides.
      if (messageId == null) return true;

      bool? suppressedByAllocationTypeFilter = null;
      bool? suppressedBySizeFilter = null;
      // Entries are "key: value" pairs separated by semicolons; entries without exactly one colon
      // and unknown keys are ignored. Keys are case-sensitive and not trimmed at the end, so "type
      // :" is ignored.
      foreach (var filter in messageId.Split(';'))
      {
        if (!filter.IsNullOrEmpty())
        {
          var filterTokens = filter.Trim().Split(':');
          if (filterTokens.Length == 2)
          {
            string valueToken = filterTokens[0];
            string filterValue = filterTokens[1].TrimStart();
            switch (valueToken)
            {
              // Repeated "type" entries are OR-ed: "type: A; type: B" matches an allocated type A
              // or B.
              case "type":
                if (suppressedByAllocationTypeFilter == null)
                  suppressedByAllocationTypeFilter = false;

                if (suppressedByAllocationTypeFilter == false && SuppressedByAllocationTypeFilter(issue, filterValue))
                  suppressedByAllocationTypeFilter = true;

                break;
              case "size":
                if (suppressedBySizeFilter == null)
                  suppressedBySizeFilter = false;

                if (suppressedBySizeFilter == false && SuppressedBySizeFilter(issue, filterValue))
                  suppressedBySizeFilter = true;

                break;
            }
          }
        }
      }

      // A key that never appeared stays null and does not restrict. "size: 1KB" alone leaves the
      // type filter null, so the size test decides. A MessageId with no valid entries returns
      // true.
      return suppressedByAllocationTypeFilter != false && suppressedBySizeFilter != false;
    }

    private static bool SuppressedByCheckIdFilter(Issue issue, IssueType[] suppressedIssueTypes) => suppressedIssueTypes.Contains(issue.Type);

    private static bool SuppressedBySizeFilter(Issue issue, string sizeFilterValue)
    {
      var issueByteCount = issue.Occurrence.TotalAmount;
      var convertedBytes = SizeConverter.TryParseBytes(sizeFilterValue);
      // Suppresses when the issue's total amount is at or below the parsed limit; an unparseable
      // value falls back to the default of the parsed type.
      return issueByteCount <= convertedBytes.GetValueOrDefault();
    }

    /// <summary>
    /// Exact, case-sensitive comparison with the full allocated type name.
    /// </summary>
    private static bool SuppressedByAllocationTypeFilter(Issue issue, string typeFilterValue) => issue.Occurrence.AllocatedTypeName == typeFilterValue;

    /// <summary>
    /// Matches the metadata names of instance and static constructors.
    /// </summary>
    private bool IsConstructorFrame(string methodName) => methodName == ".ctor" || methodName == ".cctor";

    private NavigationInfoContainer GetNavigationInfo(Method method)
    {
      // The factory may run more than once under concurrent calls; only one result is stored.
      return myMethodToNavigationInfo.GetOrAdd(method, m =>
      {
        MethodNameParts methodNameParts = m.NameParts;

        // Navigation info is built from the method's ETW name, type and signature parts.
        var callTreeNavigationInfo = ETWNavigation.BuildCallTreeNavigationInfoFromETW(
          methodNameParts.Name, methodNameParts.NamespaceAndType, methodNameParts.EtwSignature);

        return NavigationInfoContainerBuilder.Build(callTreeNavigationInfo);
      });
    }

    [CanBeNull]
    private IDeclaredElement? GetDeclaredElement(Method method)
    {
      // The first call stores a pointer, or null on failure. Later calls keep an existing pointer
      // and retry only a stored null. The pointer is resolved again on each call, so it can yield
      // null if the element no longer exists.
      return myMethodToDeclaredElement
        .AddOrUpdate(method,
          m => TryFindDeclaredElement(method)?.CreateElementPointer(),
          (m, elementPointer) => elementPointer ?? TryFindDeclaredElement(method)?.CreateElementPointer())
        ?.FindDeclaredElement();
    }

    [CanBeNull]
    private IDeclaredElement TryFindDeclaredElement(Method method)
    {
      var navigationInfo = GetNavigationInfo(method);
      IEnumerable<IDeclaredElement> declaredElementsByNavigationInfo;
      using (CompilationContextCookie.GetOrCreate(myModuleReferenceResolveContext))
      {
        declaredElementsByNavigationInfo = PsiNavigationHelper.GetDeclaredElementsByNavigationInfo(mySolution, navigationInfo);
      }

      // SingleItem yields null for zero or several matches, so an ambiguous method is treated as
      // not suppressed.
      var declaredElement = declaredElementsByNavigationInfo.SingleItem();

      if (declaredElement == null)
      {
        myLogger.Warn($"{method.NameParts} have {declaredElementsByNavigationInfo.Count()} matching declared elements, assuming it is not ignored");
        return null;
      }

      return declaredElement;
    }

    public void Reanalyze()
    {
      myLogger.Trace(nameof(Reanalyze));

      // Taking the next lifetime ends the old subscription and any read activity running under it
      // before the list is cleared.
      var lifetime = myLifetimeRow.Next();
      Clear(lifetime);
      Resubscribe(lifetime);
    }

    private void Clear(Lifetime lifetime)
    {
      // Runs on the main thread, either immediately or queued, and is dropped if the new lifetime
      // ends first.
      myLocks.ExecuteOrQueue(lifetime, nameof(Reanalyze) + "." + nameof(Clear), () =>
      {
        myLogger.Trace(nameof(Clear));
        myActiveIssues.Clear();
      });
    }

    public IReadonlyCollectionEvents<Issue> ActiveIssues => myActiveIssues;

    public IDataProvider<ProcessingState> State { get; }
  }
}
