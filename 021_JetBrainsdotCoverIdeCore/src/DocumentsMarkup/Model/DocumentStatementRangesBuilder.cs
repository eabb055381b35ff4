/*
 * TryBuildStatementRanges looks up the snapshot's statements for the document's path, turns them
 * into text ranges, wraps them in a collection and rebuilds that collection whenever the document
 * changes, for as long as the lifetime lives. GetStatementRanges first checks whether the
 * document's checksum matches the snapshot's. If it does, the ranges are marked exact; if not,
 * they are placed on the current text. The checksum check, the fallback text, the change
 * subscription and the collection factory are all virtual, so subclasses can choose other texts or
 * collection types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.changes;
using JetBrains.Application.Threading;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentManagers;
using JetBrains.DocumentManagers.impl;
using JetBrains.DocumentModel;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model
{
  /// <summary>
  /// Places a snapshot's statements of a source file on its document. Where the document's text is the one the
  /// snapshot was built from (same checksum), the ranges are exact; else they are placed by line and column on the
  /// text as it is, and placed again after each edit.
  /// </summary>
  public abstract class DocumentStatementRangesBuilder
  {
    private readonly ILogger myLogger;
    private readonly ChangeManager myChangeManager;
    private readonly DocumentManager myDocumentManager;
    private readonly IDocumentContextProvider myDocumentContextProvider;
    private readonly IDocumentChecksumsCache myDocumentChecksumsCache;
    private readonly IShellLocks myShellLocks;

    protected DocumentStatementRangesBuilder(ILogger logger, ChangeManager changeManager, DocumentManager documentManager,
      IDocumentContextProvider documentContextProvider, IDocumentChecksumsCache documentChecksumsCache, IShellLocks shellLocks)
    {
      myLogger = logger;
      myChangeManager = changeManager;
      myDocumentManager = documentManager;
      myDocumentContextProvider = documentContextProvider;
      myDocumentChecksumsCache = documentChecksumsCache;
      myShellLocks = shellLocks;
    }

    /// <summary>
    /// The ranges, kept up to date while the lifetime lives; null when the workspace has no statements of the document.
    /// </summary>
    public DocumentStatementRangesCollection TryBuildStatementRanges(Lifetime lifetime, IDocument document, IWorkspaceContext workspaceContext)
    {
      // A document with no project file, or a file the workspace has no statements for, returns
      // null before any ranges are built or any subscription is made.
      var filePath = myDocumentContextProvider.TryGetSourceFilePath(document);
      var statementsInfo = filePath == null ? null : workspaceContext.TryGetDocumentStatements(filePath);
      if (statementsInfo == null)
        return null;

      // The modification stamp and the exact flag come out alongside the ranges so that the
      // collection records which text version they belong to.
      var ranges = GetStatementRanges(document, workspaceContext, statementsInfo, out var modificationStamp, out var exactRanges);
      var collection = CreateDocumentStatementRangesCollection(document, workspaceContext, modificationStamp, ranges, exactRanges);
      // The collection is disposed when the lifetime ends.
      lifetime.OnTermination(collection.Dispose);
      // The subscription lives as long as the lifetime. Each rebuild reuses the statements read in
      // the first step and only recomputes their placement on the document's new text.
      AttachRebuildEventToDocumentChanges(lifetime, document, workspaceContext, () =>
      {
        var newRanges = GetStatementRanges(document, workspaceContext, statementsInfo, out var newModificationStamp, out var newExactRanges);
        collection.ResetData(newModificationStamp, newRanges, newExactRanges);
      });
      return collection;
    }

    private IList<StatementTextRange> GetStatementRanges(IDocument document, IWorkspaceContext workspaceContext,
      DocumentStatementsInfo statementsInfo, out int modificationStamp, out bool exactRanges)
    {
      DocumentLineInfo[] linesInfo;
      // Exact placement needs a matching checksum; the lines and stamp then describe the text that
      // was checksummed.
      exactRanges = TryGetDocumentInfoByChecksum(document, statementsInfo.Checksum, workspaceContext, out var knownModificationStamp, out linesInfo);
      if (exactRanges)
        modificationStamp = knownModificationStamp.Value;
      else
        GetDocumentInfoForUnknownChecksum(document, workspaceContext, out modificationStamp, out linesInfo);
      myLogger.Trace("Statement ranges of {0} placed on stamp {1}, exact={2}", document.Moniker, modificationStamp, exactRanges);

      // Each statement's line and column span becomes an offset range on the chosen lines. Ranges
      // that come out invalid, for example when a line lies past the end of the edited text, are
      // dropped, and the rest are sorted by start offset, which is the order the collection takes
      // them in.
      return statementsInfo.Statements
        .Select(statement => new StatementTextRange(statement.Id, PdbStatementRangesConverter.GetTextRange(linesInfo,
          statement.StartLine, statement.StartColumn, statement.EndLine, statement.EndColumn)))
        .Where(statement => statement.Range.IsValid)
        .OrderBy(statement => statement.Range.StartOffset)
        .ToList();
    }

    protected virtual void AttachRebuildEventToDocumentChanges(Lifetime lifetime, IDocument document, IWorkspaceContext workspaceContext, Action rebuildEventHandler)
    {
      myChangeManager.Changed2.Advise(lifetime, args =>
      {
        // Rebuilds only for a project file document change that concerns this very document;
        // changes to other documents are ignored.
        var change = args.ChangeMap.GetChange<ProjectFileDocumentChange>(myDocumentManager.ChangeProvider);
        if (change != null && change.Document == document)
          rebuildEventHandler();
      });
    }

    /// <summary>
    /// Finds the text the checksum is of: here, the document's text as it is.
    /// </summary>
    protected virtual bool TryGetDocumentInfoByChecksum(IDocument document, DocumentChecksum checksum, IWorkspaceContext workspaceContext,
      out int? modificationStamp, out DocumentLineInfo[] linesInfo)
    {
      // The checksum, the stamp and the lines are all read under one read lock, so they describe
      // the same text version.
      using (myShellLocks.UsingReadLock())
      {
        // A forbidden algorithm skips the comparison and counts as a mismatch, so the ranges fall
        // back to inexact placement.
        if (!ChecksumAlgorithmsHelper.IsForbiddenAlgorithm(checksum.AlgorithmId) &&
            ArrayUtil.Equals(myDocumentChecksumsCache.GetOrCalculateChecksum(document, checksum.AlgorithmId), checksum.Value))
        {
          modificationStamp = document.LastModificationStamp;
          linesInfo = PdbStatementRangesConverter.GetDocumentLinesInfo(document);
          return true;
        }
      }

      // On a mismatch the out values are null; the caller then uses the unknown-checksum path
      // instead.
      modificationStamp = null;
      linesInfo = null;
      return false;
    }

    /// <summary>
    /// The text on which ranges of an unknown text are placed: here, the document's text as it is.
    /// </summary>
    protected virtual void GetDocumentInfoForUnknownChecksum(IDocument document, IWorkspaceContext workspaceContext,
      out int modificationStamp, out DocumentLineInfo[] linesInfo)
    {
      // The stamp and the lines are read under one read lock, so they belong to the same version
      // of the text.
      using (myShellLocks.UsingReadLock())
      {
        modificationStamp = document.LastModificationStamp;
        linesInfo = PdbStatementRangesConverter.GetDocumentLinesInfo(document);
      }
    }

    /// <summary>
    /// The stamp is unused here, but it is passed so that overrides can record which text version
    /// the ranges belong to.
    /// </summary>
    protected virtual DocumentStatementRangesCollection CreateDocumentStatementRangesCollection(IDocument document,
      IWorkspaceContext workspaceContext, int documentModificationStamp, IList<StatementTextRange> sortedStatementRangesList, bool exactRanges) =>
      new DocumentStatementRangesCollection(sortedStatementRangesList, exactRanges);
  }
}
