using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Model
{
  /// <summary>
  /// A source range in a document; the id is set once the point is stored, and equal ranges of one
  /// document share it.
  /// </summary>
  public class SequencePoint
  {
    public static readonly IEqualityComparer<SequencePoint> IdComparer = new SequencePointIdComparer();

    public SequencePoint(DocumentPosition documentPosition, Document document)
    {
      DocumentPosition = documentPosition;
      Document = document;
    }

    public SequencePointId Id { get; set; }
    public DocumentPosition DocumentPosition { get; }
    public Document Document { get; }

    public override string ToString() =>
      $"{Document?.Path}:{DocumentPosition.StartLine}:{DocumentPosition.StartColumn}-{DocumentPosition.EndLine}:{DocumentPosition.EndColumn}";

    private sealed class SequencePointIdComparer : IEqualityComparer<SequencePoint>
    {
      public bool Equals(SequencePoint x, SequencePoint y) => x?.Id == y?.Id;
      public int GetHashCode(SequencePoint obj) => obj.Id.GetHashCode();
    }
  }
}
