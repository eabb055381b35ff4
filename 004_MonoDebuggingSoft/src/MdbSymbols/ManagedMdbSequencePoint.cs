/*
 * Exposes one MDB line-number entry as a sequence point. Row, column, offset and hidden flag pass
 * straight through, and the source document is fetched from the symbol reader by the entry's file
 * index on first request, then kept.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Mono.CompilerServices.SymbolWriter;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.MdbSymbols;

public class ManagedMdbSequencePoint : ManagedSequencePoint
{
  private readonly LineNumberEntry                myLineNumberEntry;
  private readonly IManagedSymbolReaderInternal   myInternalReader;
  /// <summary>
  /// Null until Document is first read successfully.
  /// </summary>
  private          IManagedSymbolDocument         myDocument;

  public ManagedMdbSequencePoint([NotNull] LineNumberEntry lineNumberEntry, [NotNull] IManagedSymbolReaderInternal internalReader)
  {
    myLineNumberEntry = lineNumberEntry;
    myInternalReader  = internalReader;
  }

  public override int StartLine => myLineNumberEntry.Row;
  public override int EndLine => myLineNumberEntry.EndRow;
  public override int StartColumn => myLineNumberEntry.Column;
  public override int EndColumn => myLineNumberEntry.EndColumn;
  public override int Offset  => myLineNumberEntry.Offset;
  public override bool IsHidden => myLineNumberEntry.IsHidden;

  /// <summary>
  /// The reader is asked only once, and later reads return the cached document. An index the reader
  /// cannot resolve throws KeyNotFoundException instead of returning null; nothing is cached then,
  /// so the next read asks again.
  /// </summary>
  public override IManagedSymbolDocument Document
  {
    get
    {
      if (myDocument != null)
        return myDocument;
      var documentIndex = myLineNumberEntry.File;
      var document      = myInternalReader.GetDocument(documentIndex);
      if (document == null)
        throw new KeyNotFoundException($"Failed to GetDocument for index {documentIndex}");
      return myDocument = document;
    }
  }
}
