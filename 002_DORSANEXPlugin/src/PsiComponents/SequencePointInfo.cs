using System;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Implementation.Highlightings;
using DORSANEX.Plugin.Model;
using JetBrains.DocumentModel;

namespace DORSANEX.Plugin.PsiComponents
{
  /// <summary>
  /// What a highlighter of a sequence point carries: the point, the document checksum it was placed
  /// against, the range that follows edits, and the actions its menu offers.
  /// </summary>
  public class SequencePointInfo
  {
    public SequencePointInfo(SequencePoint sp, DocumentChecksumPair initialChecksum, IRangeMarker rangeMarker,
      Action reanalyzeAction, Action findRelatedIssues, SuppressActionsGenerator suppressActionsGenerator)
    {
      SequencePoint = sp;
      InitialChecksum = initialChecksum;
      Marker = rangeMarker;
      ReanalyzeAction = reanalyzeAction;
      FindRelatedIssues = findRelatedIssues;
      SuppressActionsGenerator = suppressActionsGenerator;
    }

    public SequencePoint SequencePoint { get; }
    public DocumentChecksumPair InitialChecksum { get; }
    public IRangeMarker Marker { get; }
    public Action ReanalyzeAction { get; }
    public Action FindRelatedIssues { get; }
    public SuppressActionsGenerator SuppressActionsGenerator { get; }
  }
}
