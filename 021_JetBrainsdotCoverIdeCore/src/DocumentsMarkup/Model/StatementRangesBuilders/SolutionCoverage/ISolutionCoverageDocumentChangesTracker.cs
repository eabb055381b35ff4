using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.DocumentsMarkup.Model.StatementRangesBuilders.SolutionCoverage
{
  /// <summary>
  /// The saved states of documents and the edits made since, so that coverage of an earlier text still lines up.
  /// </summary>
  public interface ISolutionCoverageDocumentChangesTracker
  {
    IProperty<bool> IsTracking { get; }

    /// <summary>
    /// Records edits while the lifetime lives.
    /// </summary>
    void StartTracking(Lifetime trackingLifetime);

    ISignal<IDocument> DocumentChanged { get; }

    bool HasChanges(IDocument document, int fromModificationStamp);

    /// <summary>
    /// The edits made since the state with the stamp.
    /// </summary>
    IReadOnlyList<DocumentChangeInfo> GetChanges(IDocument document, int fromModificationStamp);

    bool TryGetDocumentInfoByChecksum(IDocument document, DocumentChecksum checksum, out int? modificationStamp, out DocumentLineInfo[] linesInfo);

    bool TryGetLastSavedState(IDocument document, out int? modificationStamp, out DocumentLineInfo[] linesInfo);

    IEnumerable<Pair<IDocument, int>> GetChangesHistoryLengthBeforeLastSave();

    void ForgetOldChanges(IEnumerable<Pair<IDocument, int>> changesHistoryLengthToForget);
  }
}
