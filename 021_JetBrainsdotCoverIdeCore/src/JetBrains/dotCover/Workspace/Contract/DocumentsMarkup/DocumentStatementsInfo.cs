using System.Collections.Generic;
using JetBrains.Common.Ide.Core.DocumentsMarkup;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  /// <summary>
  /// A source file's statements in a snapshot, with the checksum the file had when it was built.
  /// </summary>
  public class DocumentStatementsInfo
  {
    public DocumentStatementsInfo(DocumentChecksum checksum, IReadOnlyList<PdbStatementRange> statements)
    {
      Checksum = checksum;
      Statements = statements;
    }

    public DocumentChecksum Checksum { get; }
    public IReadOnlyList<PdbStatementRange> Statements { get; }
  }
}
