/*
 * Holds a document's sorted statement ranges and keeps them in line with edits reported by the
 * change tracker, shifting ranges instead of rebuilding them. Edits are applied at creation and
 * then after grouped change notifications, in tasks chained one after another so that two never
 * run at once. A reset cancels pending work, reapplies changes from the new stamp and then signals
 * that all statements changed. Range data and the task state are changed under the collection's
 * write lock. Each applied edit moves myDocumentModificationStamp forward, and that stamp marks
 * where the next application starts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.DocumentModel;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
  internal class SolutionCoverageDocumentStatementRangesCollection : DocumentStatementRangesCollection
  {
    [NotNull] private readonly ILogger myLogger;

    [NotNull] private readonly IDocument myDocument;

    [NotNull] private readonly ISolutionCoverageDocumentChangesTracker myDocumentChangesTracker;

    [NotNull] private readonly IThreading myThreading;

    /// <summary>
    /// This is the document stamp up to which edits have been applied. The tracker is asked only
    /// for edits after it.
    /// </summary>
    private int myDocumentModificationStamp;
    /// <summary>
    /// Each edit that needs a new statement id takes the next value from here and increments it.
    /// </summary>
    private int myNextSyntheticStatementIndex;
    /// <summary>
    /// This is the tail of the task chain. New work is attached to it, so edit applications run in
    /// order.
    /// </summary>
    private Task myApplyChangesTask;
    private CancellationTokenSource myApplyChangesTaskCts;

    public SolutionCoverageDocumentStatementRangesCollection(
      int documentModificationStamp,
      [NotNull] IEnumerable<StatementTextRange> sortedStatementRanges,
      bool exactRanges,
      [NotNull] IDocument document,
      [NotNull] ISolutionCoverageDocumentChangesTracker documentChangesTracker,
      [NotNull] IThreading threading)
      : base(sortedStatementRanges, exactRanges)
    {
      myLogger = Logger.GetLogger(GetType());
      myDocument = document;
      myDocumentChangesTracker = documentChangesTracker;
      myThreading = threading;
      myDocumentModificationStamp = documentModificationStamp;

      // Notifications are grouped over 50 ms, so a burst of keystrokes leads to one application
      // pass rather than one per edit.
      var documentChangedGroupingEvent = myThreading.CreateGroupingEvent(Lifetime, "SolutionCoverageDocumentStatementRangesCollection.DocumentChanged", TimeSpan.FromMilliseconds(50), null);
      documentChangedGroupingEvent.Outgoing.Advise(
        Lifetime, arg => {
                    // A write lock is taken because StartNewApplyChangesTask replaces the task
                    // chain and cancellation source.
                    using (Lock.WriteLock.Using())
                      StartNewApplyChangesTask(false, true, "Processing current document changes after document has been changed");
                  });

      // The chain starts on a task that completes only after the synchronous pass below, so
      // grouped notifications that arrive earlier wait for it.
      var startProcessingDocumentChangesTask = new TaskCompletionSource<Missing>();
      myApplyChangesTask = startProcessingDocumentChangesTask.Task;

      myDocumentChangesTracker.DocumentChanged.Advise(
        Lifetime, changedDocument => {
                    // The tracker reports every document, so events for other documents are
                    // ignored.
                    if (ReferenceEquals(changedDocument, document))
                      documentChangedGroupingEvent.FireIncomingDontProlongate();
                  });

      myLogger.Trace("Processing current document changes after collection has been created");
      // Edits made between the stamp passed in and now are applied before the collection is used.
      ApplyCurrentDocumentChanges(CancellationToken.None, out _);
      myLogger.Trace("Processing document changes finished");

      startProcessingDocumentChangesTask.SetResult(Missing.Value);
    }

    public override bool IsSyncWithDocument()
    {
      // The caller must already hold the read lock, and the assertion checks it.
      LogEx.Assert(myLogger, Lock.ReadLock.HasReadAccess(Thread.CurrentThread), "Read lock must be acquired");

      // The collection is in sync when the tracker reports no edits after the last applied stamp.
      return !myDocumentChangesTracker.HasChanges(myDocument, myDocumentModificationStamp);
    }

    protected override void ResetDataUnderWriteLock(int documentModificationStamp, IEnumerable<StatementTextRange> sortedStatementRanges, bool exactRanges)
    {
      myDocumentModificationStamp = documentModificationStamp;

      base.ResetDataUnderWriteLock(documentModificationStamp, sortedStatementRanges, exactRanges);

      // Because cancelPrevious is true, queued work for the old data is cancelled. The
      // AllStatementsChanged signal is raised after the new task ends, whatever its outcome.
      StartNewApplyChangesTask(true, false, "Processing current document changes after collection has been reset")
        .ContinueWith(_ => RaiseStatementRangesChangedSignal(StatementRangesChangedEventArgs.AllStatementsChanged), TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// This is left empty. After a reset, the change signal comes from the continuation in
    /// ResetDataUnderWriteLock.
    /// </summary>
    protected override void AfterReset()
    {
    }

    /// <summary>
    /// A cancelling call swaps in a new token source. Otherwise the existing one is kept, so
    /// grouped runs share a token that a later reset can cancel. With OnlyOnRanToCompletion, a
    /// queued run is itself cancelled if the run before it was cancelled or faulted. With None, a
    /// run after a reset starts whatever the earlier one did.
    /// </summary>
    private Task StartNewApplyChangesTask(bool cancelPrevious, bool raiseRangesChangedEvent, string taskName)
    {
      if (cancelPrevious)
      {
        myApplyChangesTaskCts?.Cancel();
        myApplyChangesTaskCts = new CancellationTokenSource();
      }
      else if (myApplyChangesTaskCts == null)
      {
        myApplyChangesTaskCts = new CancellationTokenSource();
      }

      var cancellationToken = myApplyChangesTaskCts.Token;

      myApplyChangesTask = myApplyChangesTask.ContinueWith(
        _ => {
               myLogger.Trace(taskName);

               // The ranges changed signal is sent only for grouped runs that really applied an
               // edit, and it lists the statements that were touched.
               var changesFound = ApplyCurrentDocumentChanges(cancellationToken, out var changedStatements);
               if (changesFound && raiseRangesChangedEvent)
                 RaiseStatementRangesChangedSignal(new StatementRangesChangedEventArgs(changedStatements));

               if (myLogger.IsTraceEnabled())
                 myLogger.Trace("Document changes processing finished. Changes found={0}", changesFound);
             },
        cancellationToken,
        cancelPrevious ? TaskContinuationOptions.None : TaskContinuationOptions.OnlyOnRanToCompletion,
        myThreading.Tasks.Scheduler);
      return myApplyChangesTask;
    }

    /// <summary>
    /// Returns true if at least one edit was applied. The out set collects the ids of statements
    /// each update reported as changed.
    /// </summary>
    private bool ApplyCurrentDocumentChanges(CancellationToken cancellationToken, out IReadOnlySet<StatementId> changedStatements)
    {
      var changedStatementsSet = new JetHashSet<StatementId>();
      changedStatements = changedStatementsSet;

      var changes = myDocumentChangesTracker.GetChanges(myDocument, myDocumentModificationStamp);
      var changesWereMade = false;

      foreach (var changeInfo in changes)
      {
        // The lock is taken per edit, and cancellation is checked inside it. A cancelled pass
        // therefore stops between edits, and the stamp matches the ranges already updated.
        using (Lock.WriteLock.Using())
        {
          cancellationToken.ThrowIfCancellationRequested();

          StatementRangesUpdater.UpdateStatementRangesList(
            SortedStatementRangesList,
            changeInfo.OldRange,
            changeInfo.NewRangeLength,
            changeInfo.NewTextIsEmpty,
            () => myNextSyntheticStatementIndex++,
            changedStatementsSet);

          // The stamp advances edit by edit, so the next pass resumes after the last edit applied.
          myDocumentModificationStamp = changeInfo.NewModificationStamp;

          changesWereMade = true;
        }
      }

      return changesWereMade;
    }
  }
}
