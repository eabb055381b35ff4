using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util.Concurrency;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  /// <summary>
  /// The text ranges of a snapshot's statements in a document, sorted by start. Exact when they were taken from the
  /// text the snapshot was built from, else placed by line and column on the text as it is.
  /// </summary>
  public class DocumentStatementRangesCollection : IDisposable
  {
    private readonly LifetimeDefinition myLifetimeDefinition = new LifetimeDefinition();
    private readonly Signal<StatementRangesChangedEventArgs> myStatementRangesChanged;

    public DocumentStatementRangesCollection(IEnumerable<StatementTextRange> sortedStatementRanges, bool exactRanges)
    {
      SortedStatementRangesList = sortedStatementRanges.ToList();
      ExactRanges = exactRanges;
      myStatementRangesChanged = new Signal<StatementRangesChangedEventArgs>(Lifetime, "DocumentStatementRangesCollection.StatementRangesChanged");
    }

    protected Lifetime Lifetime => myLifetimeDefinition.Lifetime;

    protected ReadWriteLock Lock { get; } = new ReadWriteLock();

    protected List<StatementTextRange> SortedStatementRangesList { get; }

    public bool ExactRanges { get; private set; }

    public ISignal<StatementRangesChangedEventArgs> StatementRangesChanged => myStatementRangesChanged;

    public IReadOnlyList<StatementTextRange> GetStatementRanges()
    {
      using (Lock.ReadLock.Using())
        return SortedStatementRangesList.ToList();
    }

    /// <summary>
    /// Whether the ranges are those of the document's text as it is; call under the read lock.
    /// </summary>
    public virtual bool IsSyncWithDocument() => true;

    public void ResetData(int documentModificationStamp, IEnumerable<StatementTextRange> sortedStatementRanges, bool exactRanges)
    {
      using (Lock.WriteLock.Using())
        ResetDataUnderWriteLock(documentModificationStamp, sortedStatementRanges, exactRanges);
      AfterReset();
    }

    protected virtual void ResetDataUnderWriteLock(int documentModificationStamp, IEnumerable<StatementTextRange> sortedStatementRanges, bool exactRanges)
    {
      SortedStatementRangesList.Clear();
      SortedStatementRangesList.AddRange(sortedStatementRanges);
      ExactRanges = exactRanges;
    }

    protected virtual void AfterReset() => RaiseStatementRangesChangedSignal(StatementRangesChangedEventArgs.AllStatementsChanged);

    protected void RaiseStatementRangesChangedSignal(StatementRangesChangedEventArgs args) => myStatementRangesChanged.Fire(args);

    public void Dispose() => myLifetimeDefinition.Terminate();
  }
}
