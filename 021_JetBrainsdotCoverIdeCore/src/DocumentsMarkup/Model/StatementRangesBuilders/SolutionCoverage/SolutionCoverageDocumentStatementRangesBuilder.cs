/*
 * Extends the generic statement-range builder for solution-coverage workspaces and leaves every
 * other workspace on the base behaviour. For solution coverage, it asks the document change
 * tracker when the base cannot resolve a checksum. It falls back to the last saved state of the
 * document for unknown checksums. It builds collections that apply edits incrementally. While the
 * tracker is active, edits no longer trigger full rebuilds.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.changes;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.DocumentManagers;
using JetBrains.DocumentModel;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageDocumentStatementRangesBuilder : DocumentStatementRangesBuilder
  {
    [NotNull] private readonly ISolutionCoverageDocumentChangesTracker myDocumentChangesTracker;
    [NotNull] private readonly IShellLocks myShellLocks;

    public SolutionCoverageDocumentStatementRangesBuilder(
      [NotNull] ILogger logger,
      [NotNull] ISolutionCoverageDocumentChangesTracker documentChangesTracker,
      [NotNull] IDocumentChecksumsCache documentChecksumsCache,
      [NotNull] ChangeManager changeManager,
      [NotNull] DocumentManager documentManager,
      [NotNull] IDocumentContextProvider documentContextProvider,
      [NotNull] IShellLocks shellLocks)
      : base(logger, changeManager, documentManager, documentContextProvider, documentChecksumsCache, shellLocks)
    {
      myDocumentChangesTracker = documentChangesTracker;
      myShellLocks = shellLocks;
    }

    /// <summary>
    /// For solution coverage, the base rebuild-on-change hook is attached only in lifetimes when
    /// the tracker is not tracking. While it is tracking, edits are applied incrementally by
    /// SolutionCoverageDocumentStatementRangesCollection instead of by a rebuild.
    /// </summary>
    protected override void AttachRebuildEventToDocumentChanges(Lifetime lifetime, IDocument document, IWorkspaceContext workspaceContext, Action rebuildEventHandler)
    {
      if (!workspaceContext.IsSolutionCoverageWorkspace())
        base.AttachRebuildEventToDocumentChanges(lifetime, document, workspaceContext, rebuildEventHandler);
      else
        myDocumentChangesTracker.IsTracking.WhenFalse(lifetime, notTrackingLifetime => base.AttachRebuildEventToDocumentChanges(notTrackingLifetime, document, workspaceContext, rebuildEventHandler));
    }

    /// <summary>
    /// The base lookup is tried first. The tracker is consulted only for solution-coverage
    /// workspaces and only when the base has no match for the checksum.
    /// </summary>
    protected override bool TryGetDocumentInfoByChecksum(IDocument document, DocumentChecksum checksum, IWorkspaceContext workspaceContext, out int? modificationStamp, out DocumentLineInfo[] linesInfo)
    {
      if (base.TryGetDocumentInfoByChecksum(document, checksum, workspaceContext, out modificationStamp, out linesInfo))
        return true;

      return workspaceContext.IsSolutionCoverageWorkspace() && myDocumentChangesTracker.TryGetDocumentInfoByChecksum(document, checksum, out modificationStamp, out linesInfo);
    }

    /// <summary>
    /// For solution coverage, the last saved stamp and line data from the tracker are preferred.
    /// The base fallback is used when the tracker has no saved state for the document.
    /// </summary>
    protected override void GetDocumentInfoForUnknownChecksum(IDocument document, IWorkspaceContext workspaceContext, out int modificationStamp, out DocumentLineInfo[] linesInfo)
    {
      if (!workspaceContext.IsSolutionCoverageWorkspace())
      {
        base.GetDocumentInfoForUnknownChecksum(document, workspaceContext, out modificationStamp, out linesInfo);
      }
      else {
        int? lastSavedDocumentModificationStamp;
        // A successful lookup is expected to supply a stamp, and NotNull asserts that before it is
        // unwrapped.
        if (myDocumentChangesTracker.TryGetLastSavedState(document, out lastSavedDocumentModificationStamp, out linesInfo))
          modificationStamp = lastSavedDocumentModificationStamp.NotNull();
        else
          base.GetDocumentInfoForUnknownChecksum(document, workspaceContext, out modificationStamp, out linesInfo);
      }
    }

    /// <summary>
    /// Only solution-coverage workspaces get the tracking collection. It binds the ranges to this
    /// document and the tracker so that later edits shift them in place.
    /// </summary>
    protected override DocumentStatementRangesCollection CreateDocumentStatementRangesCollection(IDocument document, IWorkspaceContext workspaceContext, int documentModificationStamp,
      [NotNull] IList<StatementTextRange> sortedStatementRangesList, bool exactRanges)
    {
      if (!workspaceContext.IsSolutionCoverageWorkspace())
        return base.CreateDocumentStatementRangesCollection(document, workspaceContext, documentModificationStamp, sortedStatementRangesList, exactRanges);

      return new SolutionCoverageDocumentStatementRangesCollection(documentModificationStamp, sortedStatementRangesList, exactRanges, document, myDocumentChangesTracker, myShellLocks);
    }
  }
}
