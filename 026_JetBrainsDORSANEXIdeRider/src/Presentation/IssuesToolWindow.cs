/*
 * Builds the tool window that lists memory issues. A toolbar holds a reanalyze button, a search
 * box and one toggle per issue type, above a multi-select grid of issue nodes. The search text and
 * the toggle states are combined into one query. For each query, OnQuerySpecified subscribes to
 * the add/remove stream of active issues under the lifetime it is given, filters issues with
 * matchers from CreateMatchers and Match, and keeps the list sorted by total amount, largest
 * first, with a size cap. IssuesGridDataRules passes the selected nodes' data to the context-menu
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell.Actions;
using JetBrains.DataFlow;
using JetBrains.DORSANEX.Ide.Rider.Actions;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using DORSANEX.Plugin.Actions;
using DORSANEX.Plugin.Dal.Storage.Impl;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Threading;
using JetBrains.Text;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Util;
using JetBrains.Util.Logging;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Implementation.Util;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.Presentation;
using DORSANEX.Plugin.resources.DorsanexCore.ThemedIcons;
using StackTrace = DORSANEX.Plugin.Model.StackTrace;

namespace JetBrains.DORSANEX.Ide.Rider.Presentation
{
  public class IssuesToolWindow
  {
    /// <summary>
    /// Search text that starts with this prefix is treated as a sequence point lookup instead of an
    /// identifier search.
    /// </summary>
    private const string SequencePointSearchPrefix = "Sequence Point Id: ";
    /// <summary>
    /// Limits how many rows the grid holds; see the insert logic in OnQuerySpecified.
    /// </summary>
    private const int MaxShownCount = 250;
    private readonly ILogger myLogger = Logger.GetLogger<IssuesToolWindow>();

    public IssuesToolWindow(
      Lifetime lifetime,
      JetBrains.Rider.Model.DorsanexModel dorsanexModel,
      ICodebaseFilterService issuesService,
      ActionGroupHost actionHost,
      IActionDefs actionDefs,
      BeControlsDataRuleProvider rootDataRuleProvider,
      ModifiedRangeStorage rangeStorage,
      IShellLocks locks,
      IssuesFilter issuesFilter,
      IconHostBase iconHostBase)
    {
      var listData = new ListEvents<IssueNode>(lifetime, "DorsanexIssuesGrid");
      
      var searchBox = new BeSearchBox();

      // An external filter request opens the tool window and writes a prefixed sequence point
      // query into the search box. That text then flows through the subscription below like typed
      // text, so the grid is filtered again.
      issuesFilter.Applied.Advise(lifetime, sequencePointId =>
      {
        dorsanexModel.ActivateToolWindow(true);
        searchBox.Text.Value = SequencePointSearchPrefix + sequencePointId;
      });

      // One boolean provider per IssueType value, each starting as true, so every issue type is
      // shown at first.
      var headerFilterData = EnumEx.GetValues<IssueType>()
        .ToDictionary(t => t, t => DataProviders.Create(true));
      // Merges the per-type providers into one provider of a type-to-enabled dictionary, so any
      // toggle change produces a fresh full map.
      var headerDataDictionaryProvider = headerFilterData.Select(kvp =>
        kvp.Value.Transform(value => (type: kvp.Key, value))).Combine().Transform(tuples => tuples.ToDictionary(t => t.type, t => t.value));
      
      // Each change to the search text or to any toggle calls OnQuerySpecified with the pair and a
      // lifetime for that query.
      searchBox.Text.ToDataProvider(lifetime)
        .CombineSafe(headerDataDictionaryProvider, (text, toggles) => (text, toggles))
        .SubscribeWithLifetimeSafe(lifetime, OnQuerySpecified);

      // Five columns with fill weights 1, 2, 4, 1 and 2; the last column has an empty header.
      var columnsList = new[]
        {
          ("Total Amount", new BeUnitSize(BeSizingType.Fill, 1), BeAlignment.BeRight),
          ("Allocated Type", new BeUnitSize(BeSizingType.Fill, 2),BeAlignment.BeLeft),
          ("Method", new BeUnitSize(BeSizingType.Fill, 4), BeAlignment.BeLeft),
          ("Issue Type", new BeUnitSize(BeSizingType.Fill, 1), BeAlignment.BeLeft),
          ("", new BeUnitSize(BeSizingType.Fill, 2), BeAlignment.BeLeft)
        };

      // Grid updates are batched through a grouping event of 100 ms. The four comparers sort the
      // first four columns in order, and the initial sort key is column 0 (Total Amount)
      // descending.
      var configuration = new TreeConfiguration(columnsList, BeTreeSelection.Multiple)
        .EnableThrottlingAndSorting(lt => locks.GroupingEvents[Rgc.Invariant].CreateEvent(lt, "ArtifactsToUI", TimeSpan.FromMilliseconds(100)),
                                                                                     new[]
                                                                                       { Comparer<IssueNode>.Create((x, y) => x.TotalAmount.CompareTo(y.TotalAmount)),
                                                                                         Comparer<IssueNode>.Create((x, y) => string.Compare(x.AllocatedTypeName, y.AllocatedTypeName, StringComparison.Ordinal)),
                                                                                         Comparer<IssueNode>.Create((x, y) => string.Compare(x.MethodTypeAndNameAndSignature, y.MethodTypeAndNameAndSignature, StringComparison.Ordinal)),
                                                                                         Comparer<IssueNode>.Create((x, y) => string.Compare(x.PresentableIssueType, y.PresentableIssueType, StringComparison.Ordinal))}, 
                                                                                                                 new SortKey(0, OrderBy.Descending))
        .WithContextMenu(actionHost, actionDefs.GetActionId<IssuesGridContextMenu>(),
          actionDefs.GetActionId<ShowStacktraceAction>());
      // Each row gets four cells. The first shows the MB-formatted Payload text, but it is sorted
      // by the numeric TotalAmount comparer above.
      var areaList = listData.GetBeList(lifetime, (nodeLt, element, nodeProperties) =>
          new List<BeControl>{element.Payload.GetRichText().WithMargin(Margin()),
                              element.AllocatedTypeName.GetRichText().WithMargin(Margin()),
                              element.MethodTypeAndNameAndSignature.GetRichText().WithMargin(Margin()),
                              element.PresentableIssueType.GetRichText().WithMargin(Margin())},
        configuration);

      BeMargin Margin() => new BeMargin(new BeMarginItem(BeMarginType.MarginIn, 4), new BeMarginItem(BeMarginType.MarginIn, 2), new BeMarginItem(BeMarginType.MarginIn, 4), new BeMarginItem(BeMarginType.MarginIn, 2));

      // Registers data rules for the grid. The focus callback lets actions move keyboard focus
      // back to the search box.
      areaList.RegisterDataRulesProvider(lifetime, rootDataRuleProvider, new IssuesGridDataRules(rangeStorage,() => searchBox.Focus.Fire()));

      var header = BeControls.GetEmptyGrid(GridOrientation.Vertical).InToolbar();

      // The button calls Reanalyze only when the service is a CodebaseFilterService; otherwise
      // clicking it does nothing.
      var refreshButton = BeControls.GetButton(BeControls.GetIcon(DorsanexCoreThemedIcons.Refresh.Id, iconHostBase), lifetime,
        () => (issuesService as CodebaseFilterService)?.Reanalyze(), "Reanalyze");
      
      header.AddItem(refreshButton);
      header.AddItem(new BeSeparator(GridOrientation.Vertical));
      
      header.AddItem(searchBox.WithFixedSize(BeControlSizes.GetSize(BeControlSizeType.Medium, BeControlSizeType.Medium2)));
      header.AddItem(new BeSeparator(GridOrientation.Vertical));
      
      header.AddItem("Issue Types:".GetBeLabel());
      foreach (var (issueType, provider) in headerFilterData)
      {
        var presentableLabel = issueType.Present().GetBeLabel();
        // The two-way binding means that clicking a toggle writes into headerFilterData, which
        // triggers a new query.
        var toggleButton = provider.ToPropertyTwoWay(lifetime, issueType.ToString())
          .GetBeToggleButton(presentableLabel, lifetime);
        header.AddItem(toggleButton);
      }
      
      // The toolbar takes its natural width and a spacer fills the rest; the grid below fills the
      // remaining height.
      var headerGrid = BeControls.GetEmptyGrid(GridOrientation.Horizontal).AddElements((header, BeSizingType.Fit), (new BeSpacer(), BeSizingType.Fill));
      var body = BeControls.GetEmptyGrid(GridOrientation.Vertical).AddElements((headerGrid, BeSizingType.Fit), (areaList, BeSizingType.Fill));

      dorsanexModel.MemoryTab.Value = body;

      void OnQuerySpecified(Lifetime queryLifetime, (string FilterQuery, Dictionary<IssueType, bool> TypeTogglesEnabled) filterQuery)
      {
        var (searchText, typeTogglesEnabled) = filterQuery;
        // Exactly one of the two matchers can be non-null; both are null for empty, non-prefixed
        // search text.
        var (sequencePointMatcher, identifierMatcher) = CreateMatchers(searchText);
        issuesService.ActiveIssues.AddRemove.Advise(queryLifetime, args =>
        {
          var issue = args.Value;
          var occurrence = issue.Occurrence;
          var issueType = issue.Type;
          switch (args.Action)
          {
            // With a sequence point query the type toggles are ignored, so such a lookup finds
            // issues of every type.
            case AddRemove.Add
              when (sequencePointMatcher != null || typeTogglesEnabled[issueType])
                && Match(issue, occurrence, identifierMatcher, sequencePointMatcher):
            {
              var node = new IssueNode(issueType,
                issue.IssueId, issue.StackTrace,
                occurrence.TotalAmount, occurrence.AllocatedTypeName,
                occurrence.MethodNameParts, occurrence.TotalAmount);
              
              // The comparison is reversed (n2 against n1) so the list stays in descending
              // TotalAmount order. A negative result encodes the insertion point: for example, -4
              // becomes index 3.
              var index = listData.BinarySearch(node, (n1, n2) => n2.TotalAmount.CompareTo(n1.TotalAmount));
              if (index < 0)
                index = -index - 1;

              // Nodes that would land at position 249 or later are dropped. With 249 rows,
              // appending at the end gives 250 >= 250 and returns.
              if (index + 1 >= MaxShownCount)
                return;
              
              listData.Insert(index, node);
              
              // After inserting into a list of 249 rows, Count is 250. That is not below the cap,
              // so the smallest row at the end is removed, leaving 249.
              if (listData.Count < MaxShownCount)
                return;
              
              listData.RemoveAt(listData.Count - 1);
              break;
            }
            case AddRemove.Remove:
              // Removes every node with the same IssueId; the pattern check skips null entries.
              listData.RemoveAll(n => n is { } && n.IssueId == issue.IssueId);
              break;
          }
        });
      }
    }

    /// <summary>
    /// Splits the search text into a sequence point predicate or an identifier matcher, never both.
    /// </summary>
    private static (Func<SequencePoint, bool>? sequencePointMatcher, IdentifierMatcher? matcher) CreateMatchers(
      string searchText)
    {
      Func<SequencePoint, bool>? sequencePointMatcher = null;
      IdentifierMatcher? matcher = null;

      if (searchText.StartsWith(SequencePointSearchPrefix))
      {
        // For "Sequence Point Id: 42" the predicate matches frames whose id equals 42. Non-numeric
        // text after the prefix gives a predicate that matches nothing, so the grid stays empty.
        if (long.TryParse(searchText.Substring(SequencePointSearchPrefix.Length), out var sequencePointLong))
          sequencePointMatcher = sequencePoint => sequencePoint.Id == new SequencePointId(sequencePointLong);
        else
          sequencePointMatcher = sequencePoint => false;
      }
      else
        matcher = CreateIdentifierMatcher(searchText);

      return (sequencePointMatcher, matcher);
    }

    /// <summary>
    /// Row model. Its values are computed once at construction, so the grid and the data rules read
    /// precomputed strings.
    /// </summary>
    private class IssueNode(
      IssueType issueType,
      IssueId issueId,
      StackTrace stackTrace,
      long allocationsTotalAmount,
      string allocatedTypeFqn,
      MethodNameParts methodNameParts,
      long totalAmount)
    {
      public IssueType IssueType { get; } = issueType;
      public IssueId IssueId { get; } = issueId;
      /// <summary>
      /// TotalAmount comes from allocationsTotalAmount, while Payload comes from totalAmount.
      /// OnQuerySpecified passes occurrence.TotalAmount to both.
      /// </summary>
      public long TotalAmount { get; } = allocationsTotalAmount;
      public string AllocatedTypeName { get; } = IssueTypeNameConverter.Convert(allocatedTypeFqn, false);
      public StackTrace StackTrace { get; } = stackTrace;
      public string AllocatedTypeFqn { get; } = allocatedTypeFqn;
      public MethodNameParts MethodNameParts { get; } = methodNameParts;
      public string PresentableIssueType { get; } = IssueTypeEx.Present(issueType);
      public string Payload { get; } = SizeConverter.ConvertToMB(totalAmount);
      public string MethodTypeAndNameAndSignature { get; } = methodNameParts.TypeAndNameAndSignature;
    }

    /// <summary>
    /// Returns null for null or empty text, which Match treats as "accept everything".
    /// </summary>
    [CanBeNull]
    private static IdentifierMatcher CreateIdentifierMatcher(string searchQuery)
    {
      if (searchQuery.IsNullOrEmpty())
        return null;

      // Text wrapped in quotes and longer than 2 characters, such as "Foo", matches the inner text
      // Foo as a plain substring. A bare pair of quotes falls through to pattern matching.
      if (searchQuery.Length > 2 && searchQuery[0] == '"' && searchQuery[searchQuery.Length - 1] == '"')
        return new IdentifierMatcher(searchQuery.Substring(1, searchQuery.Length - 2), IdentifierMatchingStyle.Substring);

      return new IdentifierMatcher(searchQuery, IdentifierMatchingStyle.Patterns, true);
    }

    /// <summary>
    /// A sequence point predicate takes precedence. Only when it is absent is the identifier
    /// matcher checked.
    /// </summary>
    private bool Match(
      Issue issue, Occurrence occurrence, 
      [CanBeNull] IdentifierMatcher matcher, [CanBeNull] Func<SequencePoint, bool> sequencePointMatcher)
    {
      // Null frames and frames without a sequence point are skipped.
      if (sequencePointMatcher is { })
        return issue.StackTrace.StackFrames.WhereNotNull().Any(frame =>
          frame.SequencePoint is { } && sequencePointMatcher(frame.SequencePoint));

      // With a matcher, an issue passes if any frame's method type and name, the allocated type
      // name, or the presented issue type matches.
      return matcher is null
             || issue.StackTrace.StackFrames
          .WhereNotNull().Any(frame => matcher.Matches(frame.Method.NameParts.TypeAndName))
             || matcher.Matches(occurrence.AllocatedTypeName)
             || matcher.Matches(issue.Type.Present());
    }
    
    /// <summary>
    /// Provides data to grid actions such as the context menu and the stack trace action.
    /// </summary>
    private class IssuesGridDataRules(ModifiedRangeStorage rangeStorage, System.Action requestFocusInSearch) : BeTreeGridDataRuleProvider<IssueNode>
    {
      private readonly ModifiedRangeStorage myRangeStorage = rangeStorage;
      private readonly System.Action myRequestFocusInSearch = requestFocusInSearch;

      public override IEnumerable<JetBrains.Application.DataContext.IDataRule> GetDataRules(
        IEnumerable<IssueNode> nodes)
      {
        // These two rules are emitted even when no rows are selected.
        yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.ModifiedRangeStorage, myRangeStorage);
        yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.RequestFocusInSearch, myRequestFocusInSearch);
        
        // Emits one set of rules per non-null selected node.
        foreach (var issueNode in nodes)
        {
          if (issueNode is not { } node)
            continue;

          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.StackTrace, node.StackTrace);
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.AllocatedTypeName, node.AllocatedTypeName);
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.AllocatedTypeFqn, node.AllocatedTypeFqn);
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.Payload, node.Payload);
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.MethodNameParts, node.MethodNameParts);
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.PresentableIssueType, node.PresentableIssueType);
          // IssueType and TotalAmount are value types, so they are wrapped in Boxed before being
          // stored as data.
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.IssueType, new JetBrains.Util.dataStructures.Boxed<IssueType>(node.IssueType));
          yield return DefaultDataRules.CreateDataRule(DorsanexDataConstants.TotalAmount, new JetBrains.Util.dataStructures.Boxed<long>(node.TotalAmount));
        }
      }
    }
  }
}
