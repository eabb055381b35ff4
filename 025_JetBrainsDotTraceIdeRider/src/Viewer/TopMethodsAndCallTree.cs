/*
 * Holds the view models behind the top methods (hot spots) list and the call tree panel.
 * MethodsListItemModel rows arrive already formatted and are gathered into a MethodListModel.
 * ITopMethodsModel publishes that list and the view's switches as data providers and controllers.
 * CallTreePanelModel combines an IRootStack, which switches the tree between calls and backtraces,
 * with an optional IProgressSource and six controllers for async continuation and await
 * aggregation. The classes only store what they are given; producers and consumers meet through
 * the provider and controller objects.
 */
using System;
using System.Collections.Generic;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Units;
using JetBrains.DotTrace.DataStructures.CallTree;

namespace JetBrains.DotTrace.Features.TopMethods
{
  /// <summary>A row of the top methods: a function, its share and its own and total payloads as text.</summary>
  public sealed class MethodsListItemModel
  {
    /// <summary>
    /// Stores each argument unchecked, so null names or payload strings pass through to whoever
    /// displays the row. Payloads are kept as text, so sorting by them needs the numbers from
    /// elsewhere.
    /// </summary>
    public MethodsListItemModel(FunctionUIDm fuid, NamePair namePair, bool isSystem, Percents percents, string ownPayloadFormatted,
      string totalPayloadFormatted)
    {
      Fuid = fuid;
      NamePair = namePair;
      IsSystem = isSystem;
      Percents = percents;
      OwnPayloadFormatted = ownPayloadFormatted;
      TotalPayloadFormatted = totalPayloadFormatted;
    }

    public FunctionUIDm Fuid { get; }
    public NamePair NamePair { get; }
    public bool IsSystem { get; }
    public Percents Percents { get; }
    public string OwnPayloadFormatted { get; }
    public string TotalPayloadFormatted { get; }

    /// <summary>
    /// The row's text form is its NamePair's text form, so anything that prints or compares the row
    /// as a string sees only the name, not its share or payloads.
    /// </summary>
    public override string ToString() => NamePair.ToString();
  }

  public sealed class MethodListModel
  {
    /// <summary>
    /// Keeps the list reference it is given; the model adds no copy, so a later change to that list
    /// shows through Items.
    /// </summary>
    public MethodListModel(IReadOnlyList<MethodsListItemModel> items)
    {
      Items = items;
    }

    public IReadOnlyList<MethodsListItemModel> Items { get; }
  }

  /// <summary>A computation's progress, shown only after a moment.</summary>
  public sealed class DeferredProgressModel
  {
    public DeferredProgressModel(IDataProvider<bool> deferredInProgress)
    {
      // The flag is whatever the provider reports; this class neither sets it nor applies the
      // delay.
      DeferredInProgress = deferredInProgress;
    }

    public IDataProvider<bool> DeferredInProgress { get; }
  }

  /// <summary>The top methods (hot spots) of a snapshot under the call tree's selection.</summary>
  public interface ITopMethodsModel
  {
    /// <summary>
    /// Controllers can be written by the view; the IDataProvider members below are read-only from
    /// the model's outside.
    /// </summary>
    IDataController<bool> IsActive { get; }
    IDataController<bool> FollowCallTree { get; }
    IDataController<bool> SortByTotal { get; }
    IDataController<string> Search { get; }
    IDataProvider<bool> AreCalculatedForSelection { get; }
    IDataProvider<bool> AreSystemFunctionsShown { get; }
    IDataProvider<CallTreePath> CallTreePrefix { get; }
    IDataProvider<bool> HideSystemFunctionsButtonState { get; }
    /// <summary>
    /// A plain callback rather than a controller: the view calls it with the button's new state,
    /// and the result comes back through HideSystemFunctionsButtonState.
    /// </summary>
    Action<bool> HideSystemFunctionsButtonCallback { get; }
    IDataProvider<string> RootMethodName { get; }
    IDataProvider<string> NoItemsText { get; }
    DeferredProgressModel ProgressModel { get; }
    IDataProvider<MethodListModel> MethodsListModel { get; }
  }
}

namespace JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.CallTree
{
  using JetBrains.DotTrace.Features.TopMethods;

  /// <summary>The root of the call tree and its direction: calls, or backtraces to the callers.</summary>
  public interface IRootStack
  {
    IDataProvider<bool> IsBacktrace { get; }
    /// <summary>
    /// True switches the root to backtraces (callers), false to calls; the new direction is read
    /// back through IsBacktrace.
    /// </summary>
    void ChangeDirection(bool isBacktrace);
    void ChangeAsyncContinuationAggregation(bool aggregate);
    void ChangeAsyncAwaitsAggregation(bool aggregate);
  }

  /// <summary>Where a computation's progress comes from.</summary>
  public interface IProgressSource
  {
    /// <summary>
    /// Called by the panel to get a progress model; the model's lifetime and who owns it are up to
    /// the implementation.
    /// </summary>
    DeferredProgressModel CreateProgressModel();
  }

  /// <summary>The call tree panel's state: its root, direction and async aggregation.</summary>
  public sealed class CallTreePanelModel
  {
    /// <summary>
    /// progressSource defaults to null, so code reading ProgressSource must handle a panel with no
    /// progress. The other two arguments are stored unchecked.
    /// </summary>
    public CallTreePanelModel(IRootStack rootStack, IDataProvider<bool> hasBacktraces, IProgressSource progressSource = null)
    {
      RootStack = rootStack;
      HasBacktraces = hasBacktraces;
      ProgressSource = progressSource;
    }

    public IRootStack RootStack { get; }
    public IDataProvider<bool> HasBacktraces { get; }
    public IProgressSource ProgressSource { get; }
    /// <summary>
    /// Each of these six controllers is created per panel when the object is built: the
    /// availability and aggregation flags start false and the payload texts start null, until some
    /// producer sets them.
    /// </summary>
    public IDataController<bool> AreContinuationsAvailable { get; } = DataProviders.Create(false);
    public IDataController<bool> AreAwaitsAvailable { get; } = DataProviders.Create(false);
    public IDataController<string> ContinuationPayload { get; } = DataProviders.Create<string>(null);
    public IDataController<string> AwaitsPayload { get; } = DataProviders.Create<string>(null);
    public IDataController<bool> AggregateContinuations { get; } = DataProviders.Create(false);
    public IDataController<bool> AggregateAwaits { get; } = DataProviders.Create(false);
  }
}
