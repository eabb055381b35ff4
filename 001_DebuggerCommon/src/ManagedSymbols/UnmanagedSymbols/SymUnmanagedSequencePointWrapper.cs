/*
 * Adapts a native sequence point to the managed sequence point type. Positions, the IL offset and
 * the hidden flag are read directly from the wrapped value. The document is looked up through the
 * reader only when it is first asked for.
 */
using JetBrains.Annotations;
using Microsoft.DiaSymReader;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  /// <summary>
  /// A sequence point of the native reader; its document wrapper is shared through the reader's cache.
  /// </summary>
  public class SymUnmanagedSequencePointWrapper : ManagedSequencePoint
  {
    private readonly SymUnmanagedSequencePoint mySequencePoint;
    private readonly SymUnmanagedReaderImpl myReader;
    private IManagedSymbolDocument myDocument;

    public SymUnmanagedSequencePointWrapper(SymUnmanagedSequencePoint sequencePoint, [NotNull] SymUnmanagedReaderImpl reader)
    {
      mySequencePoint = sequencePoint;
      myReader = reader;
    }

    public override int StartLine => mySequencePoint.StartLine;
    public override int EndLine => mySequencePoint.EndLine;
    public override int StartColumn => mySequencePoint.StartColumn;
    public override int EndColumn => mySequencePoint.EndColumn;
    public override int Offset => mySequencePoint.Offset;
    public override bool IsHidden => mySequencePoint.IsHidden;
    /// <summary>
    /// The lookup runs only on the first access. If it returns null, the field stays null and the
    /// next access asks the reader again.
    /// </summary>
    public override IManagedSymbolDocument Document => myDocument ?? (myDocument = myReader.GetManagedDocument(mySequencePoint.Document));
  }
}
