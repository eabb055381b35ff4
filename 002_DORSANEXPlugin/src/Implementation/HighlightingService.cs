/*
 * Draws DORSANEX highlighters over the sequence points that the aggregator knows about, and keeps
 * their ranges across edits. When a text control becomes visible, all known sequence points whose
 * PDB path resolves to that document are highlighted. Later add or remove events from the
 * aggregator update every visible document. A range comes from the sequence point's line and
 * column coordinates when the document checksum matches the PDB checksum, and otherwise from a
 * saved modified range whose checksum matches the current text. When a control closes or a
 * highlighter is removed, its current range is saved, or the saved entry is dropped if the text
 * matches the PDB again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Dal.Storage.Impl;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Highlightings;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.PsiComponents;
using JetBrains.Application.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.ExternalSources.ILViewer.RangeTree;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace DORSANEX.Plugin.Implementation
{
  /// <summary>
  /// Keeps DORSANEX highlighters in visible documents in step with the aggregated sequence points, and
  /// saves edited ranges so marks can be restored when a file is reopened.
  /// </summary>
  public class HighlightingService
  {
    private readonly ILogger myLogger = Logger.GetLogger<HighlightingService>();
    private readonly IShellLocks myLocks;
    private readonly IDocumentMarkupManager myDocumentMarkupManager;
    private readonly IDocumentChecksumsCache myChecksumsCache;
    private readonly PdbFileNameToSolutionFile myPathResolverCache;
    private readonly ModifiedRangeStorage myModifiedRangeStorage;
    private readonly HighlightingTooltipProvider myHighlightingTooltipProvider;
    private readonly SuppressActionsGenerator mySuppressActionsGenerator;
    private readonly Action myReanalyzeAction;
    private readonly Action<SequencePointId> myFindRelatedIssues;
    /// <summary>
    /// Highlighters are both added and looked up under this key, and every one of them is cast to
    /// SequencePointInfo through its UserData.
    /// </summary>
    public const string DorsanexHighlightingKey = "DorsanexHighlighting";

    public HighlightingService(Lifetime lifetime, IShellLocks locks,
      IDocumentMarkupManager documentMarkupManager, ITextControlManager textControlManager,
      ICodebaseFilterService codebaseFilterService,
      SequencePointAggregator sequencePointAggregator,
      IDocumentChecksumsCache checksumsCache,
      PdbFileNameToSolutionFile pathResolverCache,
      ModifiedRangeStorage modifiedRangeStorage, IssuesFilter issuesFilter,
      HighlightingTooltipProvider highlightingTooltipProvider, SuppressActionsGenerator suppressActionsGenerator)
    {
      myLocks = locks;
      myDocumentMarkupManager = documentMarkupManager;
      myChecksumsCache = checksumsCache;
      myPathResolverCache = pathResolverCache;
      myModifiedRangeStorage = modifiedRangeStorage;
      myHighlightingTooltipProvider = highlightingTooltipProvider;
      mySuppressActionsGenerator = suppressActionsGenerator;
      // Bound as delegates so that each SequencePointInfo can start reanalysis or issue filtering
      // without a reference to these services.
      myReanalyzeAction = codebaseFilterService.Reanalyze;
      myFindRelatedIssues = issuesFilter.Apply;

      textControlManager.VisibleTextControls.AddRemove.Advise(lifetime, args =>
      {
        // Removals are ignored here; the ranges of a closing control are saved by the termination
        // callback registered below.
        if (!args.IsAdding) return;

        using (myLogger.PerformanceCookie("Start-TextControl-Highlighting"))
        {
          var visibleTextControl = args.Value;
          var document = visibleTextControl.Document;
          // Snapshot of every aggregated sequence point; only the ones that map to this document
          // are kept.
          var items = sequencePointAggregator.SequencePointToIssues.Keys.ToArray();
          var seqPointsInDocument = SequencePointsInDocument(items, document);

          AddHighlighting(document, seqPointsInDocument);

          // Registered every time a control becomes visible, so each control saves its own ranges
          // when its lifetime ends.
          ScheduleRangesUpdateAfterClose(visibleTextControl);
        }
      });

      sequencePointAggregator.SequencePointToIssues.AddRemove.Advise(lifetime, args =>
      {
        // Adds flagged as acknowledging are skipped. Every remove is processed.
        if (args.IsAdding && args.IsAcknowledging) return;

        var sequencePointToIssue = args.Value;
        // A one-element array lets the shared path filter handle a single sequence point.
        var items = new[] {sequencePointToIssue.Key};

        switch (args.Action)
        {
          case AddRemove.Add:
            foreach (var visibleTextControl in textControlManager.VisibleTextControls)
            {
              var document = visibleTextControl.Document;
              var seqPointsInDocument = SequencePointsInDocument(items, document);
              AddHighlighting(document, seqPointsInDocument);
            }

            break;
          case AddRemove.Remove:
            foreach (var visibleTextControl in textControlManager.VisibleTextControls)
            {
              var document = visibleTextControl.Document;
              var seqPointsInDocument = SequencePointsInDocument(items, document);
              RemoveHighlighting(document, seqPointsInDocument);
            }

            break;

          default:
            // Any action other than Add or Remove ends up here.
            throw new ArgumentOutOfRangeException();
        }
      });
    }

    private void ScheduleRangesUpdateAfterClose(ITextControl textControl)
    {
      // Runs when the control's lifetime terminates, under a read lock, while the markup model
      // still holds the highlighters and their tracked ranges.
      textControl.Lifetime.OnTermination(() =>
      {
        using (myLogger.PerformanceCookie("Save-Modified-Ranges"))
        using (myLocks.UsingReadLock())
        {
          var markupModel = myDocumentMarkupManager.GetMarkupModel(textControl.Document);
          foreach (var highlighter in markupModel.GetHighlightersEnumerable(DorsanexHighlightingKey))
          {
            var spInfo = (SequencePointInfo) highlighter.UserData;
            UpdateModifiedRangeIfNecessary(spInfo, textControl.Document, highlighter.Range);
          }
        }
      });
    }

    /// <summary>
    /// Recomputes the checksum with the algorithm of the initial (PDB) checksum. If the text equals
    /// the PDB version, the sequence point coordinates are enough, so any saved range is removed.
    /// Otherwise the range, its start coordinates and the current checksum are stored, so that
    /// AddHighlighting can restore the range when the text has the same checksum again.
    /// </summary>
    private void UpdateModifiedRangeIfNecessary(SequencePointInfo spInfo, IDocument document, TextRange currentRange)
    {
      var currentChecksum = myChecksumsCache.GetOrCalculateChecksum(document, spInfo.InitialChecksum.AlgorithmId);
      if (ArrayUtil.Equals(spInfo.InitialChecksum.Value, currentChecksum))
      {
        myModifiedRangeStorage.Remove(spInfo.SequencePoint.Id);
        return;
      }

      myLogger.Trace("SP.Id {0} saving modified range {1}", spInfo.SequencePoint.Id, currentRange);
      var coords = document.GetCoordsByOffset(currentRange.StartOffset);
      myModifiedRangeStorage.CreateOrUpdate(spInfo.SequencePoint.Id, currentRange, coords, currentChecksum);
    }

    /// <summary>
    /// Returns nothing for documents without a file path or with a xaml extension. The Where is
    /// lazy, so paths are resolved, on the main thread as Resolve asserts, only when the caller
    /// enumerates the result.
    /// </summary>
    private IEnumerable<SequencePoint> SequencePointsInDocument(SequencePoint[] sequencePoints, IDocument document)
    {
      var documentPath = document.TryGetFilePath();
      if (documentPath.IsEmpty ||
          documentPath.ExtensionNoDot == "xaml") // xaml files are ignored
        return Enumerable.Empty<SequencePoint>();

      return sequencePoints
        .Where(sp =>
        {
          var resolvedPath = myPathResolverCache.Resolve(sp.Document.Path);
          return !resolvedPath.IsEmpty && resolvedPath.Equals(documentPath);
        });
    }

    /// <summary>
    /// Each sequence point may already have a highlighter. A valid one is kept as is; an invalid
    /// one is removed and rebuilt. A point is left without a highlighter when neither the PDB
    /// checksum nor a saved range's checksum matches the current text.
    /// </summary>
    private void AddHighlighting(IDocument document, IEnumerable<SequencePoint> sequencePoints)
    {
      var markupModel = myDocumentMarkupManager.GetMarkupModel(document);

      // Counts every sequence point enumerated, including skipped ones, and is used only for the
      // trace at the end.
      var itemIndex = 0;
      using (myLocks.UsingReadLock())
      {
        // ToDictionary throws if two DORSANEX highlighters share a sequence point id, so at most one
        // highlighter per id must exist in a document.
        var sequencePointIdToHighlightingMap = markupModel.GetHighlightersEnumerable(DorsanexHighlightingKey)
          .ToDictionary(item => ((SequencePointInfo) item.UserData).SequencePoint.Id,
            item => item);

        foreach (var sp in sequencePoints)
        {
          itemIndex++;
          if (sequencePointIdToHighlightingMap.TryGetValue(sp.Id, out var existingItem))
          {
            // A highlighter whose range is no longer valid is removed, and the point goes through
            // the range lookup again.
            var rangeIsValid = existingItem.IsValid;

            myLogger.Trace("SP.Id {0} existing highlighter range: {1}, isValid: {2}", sp.Id, existingItem.Range,
              rangeIsValid);

            if (rangeIsValid)
              continue;

            markupModel.RemoveHighlighter(existingItem);
          }

          // If neither branch below assigns a range, this stays invalid and no highlighter is
          // added.
          var textRange = TextRange.InvalidRange;

          var checksum = myChecksumsCache.GetOrCalculateChecksum(document, sp.Document.ChecksumAlgorithmId);

          if (ArrayUtil.Equals(sp.Document.Checksum, checksum))
          {
            // The text is identical to the one the PDB was built from, so the recorded start and
            // end line and column map directly onto the document.
            textRange = document.TextRangeFromSequencePointCoords(
              (Int32<DocLine>) sp.DocumentPosition.StartLine, (Int32<DocColumn>) sp.DocumentPosition.StartColumn,
              (Int32<DocLine>) sp.DocumentPosition.EndLine, (Int32<DocColumn>) sp.DocumentPosition.EndColumn);
            
            myLogger.Trace("SP.Id {0} creating text range from sequence point", sp.Id);
          }
          else
          {
            // Example: the file was edited and closed, so a range was saved with the checksum of
            // the edited text. If it is reopened unchanged, the checksums match and the saved
            // range is used instead of the now-stale coordinates.
            if (myModifiedRangeStorage.TryGetValue(sp.Id, out var modifiedRange))
            {
              myLogger.Trace("SP.Id {0} checking modified text range {1}", sp.Id, modifiedRange.Range);
              if (ArrayUtil.Equals(modifiedRange.DocumentChecksum, checksum))
              {
                textRange = modifiedRange.Range;
                myLogger.Trace("SP.Id {0} successfully restored modified range {1}", sp.Id, textRange);
              }
              else
              {
                myLogger.Trace("SP.Id {0} modified range not restored because of checksum mismatch", sp.Id);
              }
            }
            else
            {
              myLogger.Trace("SP.Id {0} initial checksum mismatch and no saved modified text range", sp.Id);
              // simply ignore it for now, if not mapped
            }
          }

          if (textRange.IsValid)
          {
            myLogger.Trace("SP.Id {0} adding highlighter {1}", sp.Id, textRange);
            var highlighter = markupModel.AddHighlighter(DorsanexHighlightingKey, textRange, AreaType.EXACT_RANGE, 4000,
              "Runtime Performance Code Highlighter (Issue frame)", ErrorStripeAttributes.Empty,
              myHighlightingTooltipProvider, null, null);

            // Clears every greediness flag on the marker.
            var rangeMarker = CreateNonGreedyRangeMarker(document, textRange);
            // Stores the PDB checksum even when the range came from storage, so
            // UpdateModifiedRangeIfNecessary always compares the current text with the PDB
            // version.
            var documentPair = new DocumentChecksumPair(sp.Document.ChecksumAlgorithmId, sp.Document.Checksum);
            highlighter.UserData = new SequencePointInfo(
              sp: sp,
              initialChecksum: documentPair,
              rangeMarker: rangeMarker,
              reanalyzeAction: myReanalyzeAction,
              findRelatedIssues: () => { myFindRelatedIssues(sp.Id); },
              suppressActionsGenerator: mySuppressActionsGenerator);
          }
        }
      }

      myLogger.Trace("{0} sequence points processed", itemIndex);
    }

    private static IRangeMarker CreateNonGreedyRangeMarker(IDocument document, TextRange textRange)
    {
      var rangeMarker = textRange.CreateRangeMarker(document);
      rangeMarker.IsGreedyToLeft = false;
      rangeMarker.IsGreedyToRight = false;
      rangeMarker.ReallyGreedy = false;
      return rangeMarker;
    }

    /// <summary>
    /// Saves each matching highlighter's current range through UpdateModifiedRangeIfNecessary
    /// before removing it, so the position survives the removal.
    /// </summary>
    private void RemoveHighlighting(IDocument document, IEnumerable<SequencePoint> sequencePoints)
    {
      var markupModel = myDocumentMarkupManager.GetMarkupModel(document);
      // Enumerating the lazy filter here resolves the paths; the hash set gives constant-time id
      // lookups in the loop.
      var removedSpIds = sequencePoints.Select(sp => sp.Id).ToJetHashSet();

      using (myLocks.UsingReadLock())
      {
        // The highlighters are copied into an array first, because the loop removes highlighters
        // from the model it is reading.
        var highlighters = markupModel.GetHighlightersEnumerable(DorsanexHighlightingKey).ToArray();
        foreach (var highlighter in highlighters)
        {
          var spInfo = (SequencePointInfo) highlighter.UserData;
          if (removedSpIds.Contains(spInfo.SequencePoint.Id))
          {
            UpdateModifiedRangeIfNecessary(spInfo, document, highlighter.Range);
            markupModel.RemoveHighlighter(highlighter);
          }
        }
      }
    }
  }
}
