namespace JetBrains.Common.Ide.Core.DocumentsMarkup
{
  /// <summary>
  /// Where a line of a document's text starts and how long it is (without its line break).
  /// </summary>
  public struct DocumentLineInfo
  {
    public DocumentLineInfo(int startOffset, int length)
    {
      StartOffset = startOffset;
      Length = length;
    }

    public int StartOffset { get; }
    public int Length { get; }

    public override string ToString() => $"{StartOffset}+{Length}";
  }
}
