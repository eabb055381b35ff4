using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation.Inspector.Inspections
{
  /// <summary>
  /// Totals the sampled allocation amounts of the ticks it takes, per call stack and allocated type.
  /// When the stream ends it reports one suspicion per total, largest first, and becomes Ready.
  /// </summary>
  public abstract class AllocationInspection : IInspection
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<AllocationInspection>();

    private readonly IssueType myIssueType;
    private readonly IAsyncDataController<ProcessingState> myProcessingState;
    private readonly Dictionary<(BacktraceTree.Node, string), Total> myTotals = new Dictionary<(BacktraceTree.Node, string), Total>();

    private class Total
    {
      public AllocationTick First;
      public long Amount;
    }

    protected AllocationInspection(Lifetime lifetime, [NotNull] IEtwEventsProvider etwEventsProvider,
      IAsyncDataControllerGroup asyncDataControllerGroup, IssueType issueType)
    {
      myIssueType = issueType;
      myProcessingState = DataProviders.CreateAsync(Interfaces.ProcessingState.Processing, asyncDataControllerGroup);
      etwEventsProvider.OnAllocationTick.Advise(lifetime, OnAllocationTick);
      etwEventsProvider.StreamingFinished.Advise(lifetime, OnStreamingFinished);
    }

    public ISignal<Suspicion> OnSuspicion { get; } = new Signal<Suspicion>("OnSuspicion");

    public IAsyncDataProvider<ProcessingState> ProcessingState => myProcessingState;

    /// <summary>
    /// Whether the tick is of this inspection's kind.
    /// </summary>
    protected abstract bool Accepts([NotNull] EtwStreamingDal.AllocationTick tick);

    /// <summary>
    /// Closure objects are instances of the classes the C# compiler generates for captured variables.
    /// </summary>
    protected static bool IsClosureType([CanBeNull] string typeName) =>
      typeName != null && typeName.Contains("<>c__DisplayClass");

    private void OnAllocationTick(AllocationTick allocationTick)
    {
      if (!Accepts(allocationTick.Tick))
        return;

      var key = (allocationTick.BacktraceNode, allocationTick.Tick.TypeName);
      if (!myTotals.TryGetValue(key, out var total))
        myTotals.Add(key, total = new Total {First = allocationTick});
      total.Amount += allocationTick.Tick.AllocationAmount;
    }

    private void OnStreamingFinished()
    {
      foreach (var total in myTotals.Values.OrderByDescending(t => t.Amount))
      {
        var stackTrace = total.First.StackTrace;
        // The method that allocated is the innermost one in user code, else the innermost known one.
        var frame = stackTrace.FirstUserFrame ?? stackTrace.StackFrames.FirstOrDefault(f => f != null);
        if (frame == null)
        {
          ourLogger.Verbose("{0}: {1} B of {2} on a stack with no known method", myIssueType, total.Amount, total.First.Tick.TypeName);
          continue;
        }

        OnSuspicion.Fire(new Suspicion(myIssueType, stackTrace, total.First.Tick.TypeName, frame.Method.NameParts, total.Amount));
      }

      myTotals.Clear();
      myProcessingState.Value = Interfaces.ProcessingState.Ready;
    }
  }
}
