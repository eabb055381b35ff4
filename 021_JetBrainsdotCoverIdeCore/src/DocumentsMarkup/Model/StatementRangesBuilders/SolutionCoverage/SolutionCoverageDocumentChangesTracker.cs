/*
 * Keeps a per-document history of edits made in the editor to files that exist on disk, so that
 * coverage data recorded for an older file version can be mapped onto the current text. Once
 * StartTracking runs, a before-change handler records a state whenever the in-memory text matches
 * the disk content; each state carries the modification stamp from just before the edit, plus
 * checksums and line info when it is saved. An after-change handler appends each edit to the
 * newest state and fires DocumentChanged. Consumers find a saved state by checksum, then ask for
 * the edits made since its stamp. GetChangesHistoryLengthBeforeLastSave and ForgetOldChanges trim
 * old history, and every shared map is read and written under myDocumentChangesAccess.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.changes;
using JetBrains.Application.Threading;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.DocumentManagers;
using JetBrains.DocumentManagers.impl;
using JetBrains.DocumentModel;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Debug;
using JetBrains.ProjectModel;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
    /// <summary>
    /// Registered as a solution component, so the lifetime passed to the constructor ends with the
    /// solution, and the termination handler then disposes every history.
    /// </summary>
    [SolutionComponent]
    internal class SolutionCoverageDocumentChangesTracker
      : ISolutionCoverageDocumentChangesTracker
    {
        private readonly ILogger myLogger;
        private readonly DocumentManager myDocumentManager;
        private readonly ChangeManager myChangeManager;
        private readonly IDocumentSavedStatesProvider myDocumentSavedStatesProvider;
        private readonly IDocumentChecksumsCalculator myChecksumsCalculator;
        private readonly IDocumentChecksumsCache myChecksumsCache;
        private readonly IShellLocks myShellLocks;
        /// <summary>
        /// One history per document that has been changed while its file existed on disk; an entry
        /// is created on the first such change and removed once ForgetOldChanges empties it.
        /// </summary>
        private readonly IDictionary<IDocument, DocumentChangesHistory> myDocumentChangesHistory;
        /// <summary>
        /// Kept in step with myDocumentToFilePathMap; a saved-state notification arrives by file
        /// path and must reach every document open for that path.
        /// </summary>
        private readonly OneToSetMap<FileSystemPath, IDocument> myFilePathToDocumentsMap;
        /// <summary>
        /// Lets ForgetOldChanges find the path under which a document was registered, so it can
        /// also remove it from myFilePathToDocumentsMap.
        /// </summary>
        private readonly IDictionary<IDocument, FileSystemPath> myDocumentToFilePathMap;
        /// <summary>
        /// Disk checksums still waiting for the in-memory text to match them. Saved-state
        /// notifications and a first change made while memory and disk differ add entries here. An
        /// entry is consumed when a later change finds the text equal to it, and that change then
        /// records a saved state.
        /// </summary>
        private readonly IDictionary<IDocument, DocumentChecksum> myUnchangedDocumentChecksumsOnDisk;
        /// <summary>
        /// The algorithm last asked for through TryGetDocumentInfoByChecksum;
        /// CalculateDocumentChecksums then computes only that one for new saved states.
        /// </summary>
        private readonly WeakToStrongDictionary<IDocument, Guid> myLastRequestedChecksumAlgorithms;
        /// <summary>
        /// Guards all five maps and the histories inside them; handlers, queries and trimming may
        /// run on different threads.
        /// </summary>
        private readonly object myDocumentChangesAccess = new object();

        /// <summary>
        /// Used when no algorithm has been requested for a document; forbidden entries are skipped,
        /// so a saved state can hold fewer than three checksums.
        /// </summary>
        private static readonly Guid[] ourAllKnownIds =
        {
            HashAlgorithms.Md5,
            HashAlgorithms.Sha1,
            HashAlgorithms.Sha256
        };

        public SolutionCoverageDocumentChangesTracker(ILogger logger, Lifetime lifetime, DocumentManager documentManager,
            ChangeManager changeManager, IDocumentSavedStatesProvider documentSavedStatesProvider,
            IDocumentChecksumsCalculator checksumsCalculator, IDocumentChecksumsCache checksumsCache,
            IShellLocks shellLocks)
        {
            myLogger = logger;
            myDocumentManager = documentManager;
            myChangeManager = changeManager;
            myDocumentSavedStatesProvider = documentSavedStatesProvider;
            myChecksumsCalculator = checksumsCalculator;
            myChecksumsCache = checksumsCache;
            myShellLocks = shellLocks;

            myDocumentChangesHistory = new Dictionary<IDocument, DocumentChangesHistory>();
            myFilePathToDocumentsMap = new OneToSetMap<FileSystemPath, IDocument>();
            myDocumentToFilePathMap = new Dictionary<IDocument, FileSystemPath>();
            myUnchangedDocumentChecksumsOnDisk = new Dictionary<IDocument, DocumentChecksum>();
            myLastRequestedChecksumAlgorithms = new WeakToStrongDictionary<IDocument, Guid>();

            IsTracking = new Property<bool>(lifetime, "SolutionCoverageDocumentChangesTracker.IsTracking");
            DocumentChanged = new Signal<IDocument>(lifetime,
                "SolutionCoverageDocumentChangesTracker.DocumentChanged");

            // Disposing each history ends its lifetime, which also ends its saved-state
            // subscription made in AdviceDocumentSavedStateChanges.
            lifetime.OnTermination(() =>
            {
                lock (myDocumentChangesAccess)
                {
                    foreach (var documentChangesHistory in myDocumentChangesHistory.Values)
                    {
                        documentChangesHistory.Dispose();
                    }

                    myDocumentChangesHistory.Clear();
                    myFilePathToDocumentsMap.Clear();
                    myDocumentToFilePathMap.Clear();
                    myUnchangedDocumentChecksumsOnDisk.Clear();
                }
            });
        }

        /// <summary>
        /// True only while a lifetime passed to StartTracking is alive, through the Bracket below.
        /// </summary>
        public IProperty<bool> IsTracking { get; }

        /// <summary>
        /// Both subscriptions end with trackingLifetime, so changes made outside it are not
        /// recorded and histories stop growing.
        /// </summary>
        public void StartTracking(Lifetime trackingLifetime)
        {
            trackingLifetime.Bracket(
                () => IsTracking.Value = true,
                () => IsTracking.Value = false);

            // Runs before the edit is applied, so the checksums and line info taken there describe
            // the text before the change.
            myDocumentManager.BeforeAnyDocumentChanged.Advise(trackingLifetime, OnBeforeAnyDocumentChanged);

            // Only project-file document changes from the document manager's change provider
            // count; a change map without one is ignored.
            myChangeManager.Changed2.Advise(trackingLifetime,
                args =>
                {
                    var change = args.ChangeMap.GetChange<ProjectFileDocumentChange>(myDocumentManager.ChangeProvider);
                    if (change == null)
                    {
                        return;
                    }

                    OnAnyDocumentChanged(change);
                });
        }

        public ISignal<IDocument> DocumentChanged { get; }

        /// <summary>
        /// Decides whether the text about to be edited equals the disk content; if so, it records a
        /// saved state that can later be found by checksum.
        /// </summary>
        private void OnBeforeAnyDocumentChanged(DocumentChange change)
        {
            // Both change handlers expect to run under the shell's reentrancy guard and assert it.
            myShellLocks.ReentrancyGuard.AssertGuarded();
            var location = myDocumentManager.TryGetProjectFile(change.Document)?.Location;
            // Documents with no project file, or whose file does not exist on disk, get no history
            // at all.
            if (location == null || !location.ExistsFile)
            {
                return;
            }

            lock (myDocumentChangesAccess)
            {
                // Already tracked: a new saved state is added only if a pending disk checksum
                // exists and the current text matches it. This happens, for example, on the first
                // edit after a save.
                if (myDocumentChangesHistory.ContainsKey(change.Document))
                {
                    // No pending checksum means the text already diverged since the last saved
                    // state, so the edit just joins the current history item.
                    if (!myUnchangedDocumentChecksumsOnDisk.TryGetValue(change.Document, out var checksumOnDisk))
                    {
                        return;
                    }

                    var currentDocumentChecksum =
                      myChecksumsCache.GetOrCalculateChecksum(change.Document, checksumOnDisk.AlgorithmId);
                    // On a mismatch the pending checksum stays, so a later edit can still match
                    // it, for instance after the text is restored.
                    if (!ArrayUtil.Equals(currentDocumentChecksum, checksumOnDisk.Value))
                    {
                        if (myLogger.IsTraceEnabled())
                        {
                            myLogger.Trace(
                              "Document states differ on disk and in memory: file={0}, disk={1}, mem={2}",
                              change.Document.Moniker, checksumOnDisk.Value.ToHexString(),
                              currentDocumentChecksum.ToHexString());
                        }

                        return;
                    }

                    // Consumed so that edits after this one do not each add another saved state.
                    myUnchangedDocumentChecksumsOnDisk.Remove(change.Document);
                }
                else
                {
                    if (myLogger.IsTraceEnabled())
                    {
                        myLogger.Trace("Document {0} is being changed for the first time", change.Document.Moniker);
                    }

                    // First change: hashes the file on disk and the in-memory text with SHA-1 to
                    // see whether they hold the same content.
                    var fileChecksum = location.ReadStream(
                      stream => myChecksumsCalculator.Checksum(stream, HashAlgorithms.Sha1));
                    var currentDocumentChecksum = myChecksumsCache.GetOrCalculateChecksum(
                      change.Document, HashAlgorithms.Sha1);
                    if (!ArrayUtil.Equals(currentDocumentChecksum, fileChecksum))
                    {
                        if (myLogger.IsTraceEnabled())
                        {
                            myLogger.Trace(
                              "Document states differ on disk and in memory: file={0}, disk={1}, mem={2}",
                              change.Document.Moniker, fileChecksum.ToHexString(),
                              currentDocumentChecksum.ToHexString());
                        }

                        // We can only save the state if it exactly corresponds to the disk state, and in this case
                        // it's not true (the document has been changed if the content we have on disk differs).
                        StartDocumentChangesHistory(
                          change.Document, location, new DocumentState(change.OldModificationStamp));
                        myUnchangedDocumentChecksumsOnDisk[change.Document] =
                          new DocumentChecksum(HashAlgorithms.Sha1, fileChecksum);
                        return;
                    }
                }

                // Checksums of the pre-edit text, using only the last requested algorithm if there
                // is one.
                var checksums = CalculateDocumentChecksums(change.Document);
                // The stamp is the one from before this edit, so GetChanges called with it returns
                // this edit and everything after it.
                var savedDocumentState = new SavedDocumentState(
                  checksums, PdbStatementRangesConverter.GetDocumentLinesInfo(change.Document), change.OldModificationStamp);
                // Reached from the first-change branch when disk and memory match, or from the
                // tracked branch after a pending checksum matched.
                if (!myDocumentChangesHistory.TryGetValue(change.Document, out var documentChangesHistory))
                {
                    StartDocumentChangesHistory(change.Document, location, savedDocumentState);
                }
                else
                {
                    documentChangesHistory.AddState(savedDocumentState);
                }

                if (myLogger.IsTraceEnabled())
                {
                    myLogger.Trace(
                      "New saved state added for document {0}: {1}",
                      change.Document.Moniker,
                      checksums.Select(s => s.ToString()).Join(", "));
                }
            }
        }

        /// <summary>
        /// Runs after the edit, so the change is appended to whichever state
        /// OnBeforeAnyDocumentChanged just recorded, or to the newest state if none was added.
        /// </summary>
        private void OnAnyDocumentChanged(ProjectFileDocumentChange change)
        {
            myShellLocks.ReentrancyGuard.AssertGuarded();

            lock (myDocumentChangesAccess)
            {
                // Untracked documents still fire DocumentChanged below; only the recording is
                // skipped.
                if (myDocumentChangesHistory.ContainsKey(change.Document))
                {
                    // The flag tells whether the inserted text is empty or made only of line
                    // breaks and spaces; for example, inserting "\r\n  " gives true.
                    var trimmedNewText = change.NewText.Trim('\r', '\n', ' ');
                    var documentChange = new DocumentChangeInfo(
                      change.OldExtent, change.NewLength, trimmedNewText.IsEmpty(),
                      change.Document.LastModificationStamp);
                    myDocumentChangesHistory[change.Document].AddChange(documentChange);
                }
            }

            // Fired after the lock is released, so subscribers can call back into the tracker.
            DocumentChanged.Fire(change.Document);
        }

        /// <summary>
        /// Called under myDocumentChangesAccess; registers the document in all three maps, which
        /// ForgetOldChanges later undoes together.
        /// </summary>
        private void StartDocumentChangesHistory(
          IDocument document, FileSystemPath filePath, DocumentState documentState)
        {
            var documentChangesHistory = new DocumentChangesHistory(documentState, document.Moniker);
            myDocumentChangesHistory[document] = documentChangesHistory;
            myDocumentToFilePathMap[document] = filePath;
            myFilePathToDocumentsMap.Add(filePath, document);

            // The subscription lives as long as this history, so emptying and disposing it stops
            // the notifications for that path.
            AdviceDocumentSavedStateChanges(documentChangesHistory.Lifetime, filePath);
        }

        /// <summary>
        /// Each notification sets the pending disk checksum for every document open for the path;
        /// OnBeforeAnyDocumentChanged compares it with the text on the next edit.
        /// </summary>
        private void AdviceDocumentSavedStateChanges(Lifetime lifetime, FileSystemPath filePath)
        {
            myDocumentSavedStatesProvider.AdviceSavedStateChanges(
              lifetime, filePath, args =>
              {
                  lock (myDocumentChangesAccess)
                  {
                      // The path may have no documents left if their histories were removed before
                      // the notification ran.
                      if (!myFilePathToDocumentsMap.ContainsKey(args.FilePath))
                      {
                          return;
                      }

                      foreach (var document in myFilePathToDocumentsMap[args.FilePath])
                      {
                          // Document marked as unchanged until it's changed.
                          myUnchangedDocumentChecksumsOnDisk[document] = args.Checksum;
                      }

                      if (myLogger.IsTraceEnabled())
                      {
                          myLogger.Trace(
                            "Unprocessed saved state added for document {0}: {1}", args.FilePath, args.Checksum);
                      }
                  }
              });
        }

        /// <summary>
        /// For example, after a request with SHA-256 that is not forbidden, it returns one
        /// checksum; with no request, it returns one per allowed algorithm, up to three.
        /// </summary>
        private DocumentChecksum[] CalculateDocumentChecksums(IDocument document)
        {
            // Calculate checksums using the latest algorithm that was requested for this document
            // or (if none was requested) for all the known algorithms.
            if (myLastRequestedChecksumAlgorithms.TryGetValue(document, out var lastRequestedChecksumAlgorithm) &&
                !ChecksumAlgorithmsHelper.IsForbiddenAlgorithm(lastRequestedChecksumAlgorithm))
            {
                return new[]
                {
                  new DocumentChecksum(
                    lastRequestedChecksumAlgorithm,
                    myChecksumsCache.GetOrCalculateChecksum(document, lastRequestedChecksumAlgorithm))
                };
            }

            var documentChecksums = new List<DocumentChecksum>();
            foreach (var id in ourAllKnownIds)
            {
                if (ChecksumAlgorithmsHelper.IsForbiddenAlgorithm(id))
                {
                    continue;
                }

                documentChecksums.Add(new DocumentChecksum(id, myChecksumsCache.GetOrCalculateChecksum(document, id)));
            }

            return documentChecksums.ToArray();
        }

        /// <summary>
        /// False when the document is untracked or when no history state starts at
        /// fromModificationStamp, since GetChanges yields nothing for an unknown stamp.
        /// </summary>
        public bool HasChanges(IDocument document, int fromModificationStamp)
        {
            lock (myDocumentChangesAccess)
            {
                return myDocumentChangesHistory.TryGetValue(document, out var documentChangesHistory) &&
                  documentChangesHistory.GetChanges(fromModificationStamp).Any();
            }
        }

        /// <summary>
        /// Returns the edits from the state that starts at the given stamp to the end of the
        /// history; unknown documents or stamps give an empty list.
        /// </summary>
        public IReadOnlyList<DocumentChangeInfo> GetChanges(IDocument document, int fromModificationStamp)
        {
            lock (myDocumentChangesAccess)
            {
                if (!myDocumentChangesHistory.TryGetValue(document, out var documentChangesHistory))
                {
                    return EmptyList<DocumentChangeInfo>.Instance;
                }

                var changes = documentChangesHistory.GetChanges(fromModificationStamp).ToList();
                if (changes.IsEmpty())
                {
                    return changes;
                }

                // If edits piled up after the newest state, a plain state is added at the stamp of
                // the last edit. For example, with a state at 5 and edits up to stamp 9, a state
                // at 9 is added, and later edits join it, so a call with 9 returns only those.
                var lastChangeModificationStamp = changes.Last().NewModificationStamp;
                // Cannot be null here: changes were found, so the history holds at least one item.
                var lastState = documentChangesHistory.TryGetLastState().NotNull();
                if (lastState.LastModificationStamp != lastChangeModificationStamp)
                {
                    var currentStateWithLastKnownModificationStamp = new DocumentState(changes.Last().NewModificationStamp);
                    documentChangesHistory.AddState(currentStateWithLastKnownModificationStamp);
                }

                return changes;
            }
        }

        /// <summary>
        /// Finds the saved state whose content had the given checksum and returns its stamp and
        /// line info; the stamp can then be passed to GetChanges.
        /// </summary>
        public bool TryGetDocumentInfoByChecksum(
          IDocument document, DocumentChecksum checksum, out int? modificationStamp, out DocumentLineInfo[] linesInfo)
        {
            lock (myDocumentChangesAccess)
            {
                // Stored even when the lookup fails, so saved states recorded from now on carry a
                // checksum in this algorithm.
                myLastRequestedChecksumAlgorithms[document] = checksum.AlgorithmId;
                if (myDocumentChangesHistory.TryGetValue(document, out var documentChangesHistory))
                {
                    var savedDocumentState = documentChangesHistory.TryGetSavedStateByChecksum(checksum);
                    if (savedDocumentState != null)
                    {
                        modificationStamp = savedDocumentState.LastModificationStamp;
                        linesInfo = savedDocumentState.LinesInfo;
                        if (myLogger.IsTraceEnabled())
                        {
                            myLogger.Trace(
                              "Document info found by checksum for {0}: {1}", document.Moniker, checksum);
                        }

                        return true;
                    }
                }

                if (myLogger.IsTraceEnabled())
                {
                    myLogger.Trace(
                      "Document info not found by checksum for {0}: {1}", document.Moniker, checksum);
                }

                modificationStamp = null;
                linesInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the stamp and line info of the newest saved state, searching back past any plain
        /// states added by GetChanges or at the start of a history.
        /// </summary>
        public bool TryGetLastSavedState(IDocument document, out int? modificationStamp,
          out DocumentLineInfo[] linesInfo)
        {
            lock (myDocumentChangesAccess)
            {
                if (myDocumentChangesHistory.TryGetValue(document, out var documentChangesHistory))
                {
                    var lastSavedState = documentChangesHistory.TryGetLastSavedState();
                    if (lastSavedState != null)
                    {
                        modificationStamp = lastSavedState.LastModificationStamp;
                        linesInfo = lastSavedState.LinesInfo;
                        return true;
                    }
                }

                modificationStamp = null;
                linesInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Returns a collection of document/number-of-changes pairs that shows how many changes
        /// can be removed from each documents' changes history without ruining
        /// further processing of PDB changes (those which can't be matched with a saved state).
        /// For the unchanged documents: the length of the whole changes history;
        /// for the changed documents: the length of the documents' changes history before the last saved state.
        /// </summary>
        public IEnumerable<Pair<IDocument, int>> GetChangesHistoryLengthBeforeLastSave()
        {
            // Each pair says how many history items, counted from the oldest, ForgetOldChanges may
            // drop for that document.
            var result = new List<Pair<IDocument, int>>();
            // Acquire the read lock because documents' text may be being read when changes are removed
            using (myShellLocks.UsingReadLock())
            {
                lock (myDocumentChangesAccess)
                {
                    foreach (var document in myDocumentChangesHistory.Keys)
                    {
                        var documentChangesHistory = myDocumentChangesHistory[document];
                        if (myUnchangedDocumentChecksumsOnDisk.ContainsKey(document))
                        {
                            // If the document wasn't changed after opening, we can completely forget which changes
                            // were made to it previously (before closing) because all the changes are applied
                            // on disk too.
                            result.Add(Pair.Of(document, documentChangesHistory.HistoryLength));
                        }
                        else
                        {
                            // If the document has been changed after opening, we can forget changes only before
                            // the last saved state.
                            var lastSavedStateIndex = myDocumentChangesHistory[document].LastSavedStateIndex;
                            // An index of 0 or -1 means the saved state is already the first item
                            // or there is none, so nothing can be dropped and no pair is produced.
                            if (lastSavedStateIndex > 0)
                            {
                                result.Add(Pair.Of(document, lastSavedStateIndex));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Expects the pairs from GetChangesHistoryLengthBeforeLastSave; it takes the same read
        /// lock so no text is read while changes are dropped.
        /// </summary>
        public void ForgetOldChanges(IEnumerable<Pair<IDocument, int>> changesHistoryLengthToForget)
        {
            using (myShellLocks.UsingReadLock())
            {
                lock (myDocumentChangesAccess)
                {
                    foreach (var (document, length) in changesHistoryLengthToForget)
                    {
                        // Zero-length pairs are skipped; documents whose history was already
                        // removed are skipped by the lookup below.
                        if (length == 0)
                        {
                            continue;
                        }

                        if (myDocumentChangesHistory.GetValueSafe(document) is { } documentChangesHistory)
                        {
                            documentChangesHistory.ForgetOldChanges(length);
                            // An emptied history is disposed and the document removed from every
                            // map. Its next edit is then handled as a first change and starts a
                            // new history.
                            if (documentChangesHistory.HistoryLength <= 0)
                            {
                                myDocumentChangesHistory.Remove(document);
                                documentChangesHistory.Dispose();
                                var filePath = myDocumentToFilePathMap[document];
                                myDocumentToFilePathMap.Remove(document);
                                myFilePathToDocumentsMap.Remove(filePath, document);
                                myUnchangedDocumentChecksumsOnDisk.Remove(document);
                                if (myLogger.IsTraceEnabled())
                                {
                                    myLogger.Trace(
                                      "Changes history for document {0} has been emptied", document.Moniker);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A plain point in the history marked only by a modification stamp; it has no checksums,
        /// so TryGetSavedStateByChecksum never returns it.
        /// </summary>
        private class DocumentState
        {
            public DocumentState(int lastModificationStamp)
            {
                LastModificationStamp = lastModificationStamp;
            }

            public int LastModificationStamp { get; }
        }

        /// <summary>
        /// A state whose text matched the file on disk, with its checksums and line info, so
        /// coverage data for that file version can be matched to it.
        /// </summary>
        private class SavedDocumentState : DocumentState
        {
            public SavedDocumentState(
                [NotNull] IEnumerable<DocumentChecksum> checksums, DocumentLineInfo[] linesInfo,
                int lastModificationStamp) : base(lastModificationStamp)
            {
                Checksums = checksums;
                LinesInfo = linesInfo;
            }

            [NotNull] public IEnumerable<DocumentChecksum> Checksums { get; }
            public DocumentLineInfo[] LinesInfo { get; }
        }

        /// <summary>
        /// One state plus the edits made after it, in the order they arrived; the edits run until
        /// the next item's state.
        /// </summary>
        private class DocumentChangesHistoryItem
        {
            public DocumentChangesHistoryItem(DocumentState baseState)
            {
                BaseState = baseState;
                Changes = new List<DocumentChangeInfo>();
            }

            public DocumentState BaseState { get; }
            [NotNull] public IList<DocumentChangeInfo> Changes { get; }
        }

        /// <summary>
        /// Items are kept oldest first in a linked list, with two indexes, by stamp and by
        /// checksum, that point at list nodes so lookups need no scan.
        /// </summary>
        private class DocumentChangesHistory : IDisposable
        {
            private readonly LifetimeDefinition myLifetimeDefinition;
            private readonly string myDocumentMoniker;
            private readonly ILogger myLogger;
            private readonly LinkedList<DocumentChangesHistoryItem> myHistoryItems;
            private readonly IDictionary<DocumentChecksum, LinkedListNode<DocumentChangesHistoryItem>> myChecksumsDictionary;
            private readonly IDictionary<int, LinkedListNode<DocumentChangesHistoryItem>> myModificationStampsDictionary;

            /// <summary>
            /// Position of the newest saved state in the list, counted from the oldest item; -1
            /// when the history holds none.
            /// </summary>
            public int LastSavedStateIndex { get; private set; } = -1;

            public DocumentChangesHistory(DocumentState baseDocumentState, string documentMoniker)
            {
                myLifetimeDefinition = new LifetimeDefinition();
                myDocumentMoniker = documentMoniker;
                myLogger = Logger.GetLogger(typeof(SolutionCoverageDocumentChangesTracker));
                myHistoryItems = new LinkedList<DocumentChangesHistoryItem>();
                myChecksumsDictionary = new Dictionary<DocumentChecksum, LinkedListNode<DocumentChangesHistoryItem>>();
                myModificationStampsDictionary = new Dictionary<int, LinkedListNode<DocumentChangesHistoryItem>>();

                // A history always starts with one item, so AddChange has a newest item to append
                // to.
                AddState(baseDocumentState);
            }

            public Lifetime Lifetime => myLifetimeDefinition.Lifetime;
            public int HistoryLength => myHistoryItems.Count;

            public void AddState(DocumentState documentState)
            {
                // A later state with the same stamp or checksum overwrites the index entry; the
                // older node stays in the list but can no longer be looked up.
                var historyNode = myHistoryItems.AddLast(new DocumentChangesHistoryItem(documentState));
                myModificationStampsDictionary[documentState.LastModificationStamp] = historyNode;
                if (documentState is SavedDocumentState savedDocumentState)
                {
                    foreach (var checksum in savedDocumentState.Checksums)
                    {
                        myChecksumsDictionary[checksum] = historyNode;
                    }

                    LastSavedStateIndex = myHistoryItems.Count - 1;
                }
            }

            /// <summary>
            /// Every edit joins the newest item, whatever kind of state it holds.
            /// </summary>
            public void AddChange(DocumentChangeInfo change)
            {
                myHistoryItems.Last.Value.Changes.Add(change);
            }

            /// <summary>
            /// Yielded lazily; callers in the tracker enumerate it under myDocumentChangesAccess. A
            /// stamp with no state yields nothing.
            /// </summary>
            public IEnumerable<DocumentChangeInfo> GetChanges(int fromModificationStamp)
            {
                var historyListNode = myModificationStampsDictionary.GetValueSafe(fromModificationStamp);
                while (historyListNode != null)
                {
                    foreach (var change in historyListNode.Value.Changes)
                    {
                        yield return change;
                    }

                    historyListNode = historyListNode.Next;
                }
            }

            [CanBeNull]
            public SavedDocumentState TryGetSavedStateByChecksum(DocumentChecksum checksum)
            {
                var historyListNode = myChecksumsDictionary.GetValueSafe(checksum);
                return historyListNode?.Value.BaseState as SavedDocumentState;
            }

            [CanBeNull]
            public DocumentState TryGetLastState()
            {
                // The newest state, saved or not; GetChanges compares its stamp with the last
                // edit's stamp.
                return myHistoryItems.Count == 0 ? null : myHistoryItems.Last.Value.BaseState;
            }

            [CanBeNull]
            public SavedDocumentState TryGetLastSavedState()
            {
                if (myHistoryItems.Count == 0)
                {
                    return null;
                }

                var historyNode = myHistoryItems.Last;
                while (historyNode != null)
                {
                    if (historyNode.Value.BaseState is SavedDocumentState lastSavedState)
                    {
                        return lastSavedState;
                    }

                    historyNode = historyNode.Previous;
                }

                return null;
            }

            /// <summary>
            /// Drops items from the oldest end, at most as many as exist, and cleans the indexes
            /// that point at them.
            /// </summary>
            public void ForgetOldChanges(int historyLengthToForget)
            {
                if (historyLengthToForget == 0)
                {
                    return;
                }

                if (myLogger.IsTraceEnabled())
                {
                    myLogger.Trace(
                      "Removing {0} of {1} states from changes history for document {2}. Last saved state index={3}",
                      historyLengthToForget, myHistoryItems.Count, myDocumentMoniker, LastSavedStateIndex);
                }

                while (historyLengthToForget > 0 && myHistoryItems.Count > 0)
                {
                    historyLengthToForget--;
                    var removedNode = myHistoryItems.First;
                    myHistoryItems.RemoveFirst();
                    // Keeps the index relative to the remaining list. For example, with index 3,
                    // dropping two items leaves 1; once the saved state itself is dropped the
                    // index reaches -1 and stays there.
                    if (LastSavedStateIndex >= 0)
                    {
                        LastSavedStateIndex--;
                    }

                    var modificationStamp = removedNode.Value.BaseState.LastModificationStamp;
                    // The entry is removed only if it still points at this node; a newer state
                    // with the same stamp may have replaced it.
                    if (myModificationStampsDictionary[modificationStamp] == removedNode)
                    {
                        myModificationStampsDictionary.Remove(modificationStamp);
                    }

                    if (removedNode.Value.BaseState is SavedDocumentState savedDocumentState)
                    {
                        foreach (var checksum in savedDocumentState.Checksums)
                        {
                            // The same check applies to checksums, since a later saved state with
                            // identical content takes over the key.
                            if (myChecksumsDictionary[checksum] == removedNode)
                            {
                                myChecksumsDictionary.Remove(checksum);
                            }
                        }

                        if (myLogger.IsTraceEnabled())
                        {
                            myLogger.Trace(
                              "Saved state removed from changes history for document {0}: {1}",
                              myDocumentMoniker,
                              savedDocumentState.Checksums.Select(s => s.ToString()).Join(", "));
                        }
                    }
                }
            }

            /// <summary>
            /// Ending the lifetime ends the saved-state subscription bound to it in
            /// StartDocumentChangesHistory.
            /// </summary>
            public void Dispose()
            {
                myLifetimeDefinition.Terminate();
            }
        }
    }
}
