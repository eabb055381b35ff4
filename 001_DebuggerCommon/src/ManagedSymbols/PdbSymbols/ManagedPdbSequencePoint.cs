/*
 * Adapts a PDB sequence point to the managed sequence point base class, passing line, column, IL
 * offset and hidden flag through and resolving its source document through the shared reader.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbSequencePoint : ManagedSequencePoint
{
  [NotNull]
  private readonly IManagedSymbolReaderInternal myInternalReader;
  [NotNull]
  private readonly SequencePoint mySequencePoint;
  [CanBeNull]
  private IManagedSymbolDocument myDocument;

  public override int StartLine => mySequencePoint.StartLine;

  public override int EndLine => mySequencePoint.EndLine;

  public override int StartColumn => mySequencePoint.StartColumn;

  public override int EndColumn => mySequencePoint.EndColumn;

  public override int Offset => mySequencePoint.IlOffset;

  public override bool IsHidden => mySequencePoint.IsHidden;

  public override IManagedSymbolDocument Document
  {
    get
    {
      // The document is looked up by DocumentIndex on first access and cached; an index the reader
      // has no document for throws KeyNotFoundException instead of returning null.
      if (myDocument != null)
        return myDocument;
      var internalReader = myInternalReader.GetDocument(mySequencePoint.DocumentIndex);
      if (internalReader == null)
        throw new KeyNotFoundException("Failed to TryGetDocument for mySequencePoint.SourceIndex");
      return myDocument = internalReader;
    }
  }

  public ManagedPdbSequencePoint([NotNull] SequencePoint sequencePoint, [NotNull] IManagedSymbolReaderInternal internalReader)
  {
    mySequencePoint = sequencePoint;
    myInternalReader = internalReader;
  }
}
