namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  /// <summary>
  /// A statement as its PDB records it: lines and columns from 1, the end column exclusive.
  /// </summary>
  public class PdbStatementRange
  {
    public PdbStatementRange(StatementId id, int startLine, int startColumn, int endLine, int endColumn)
    {
      Id = id;
      StartLine = startLine;
      StartColumn = startColumn;
      EndLine = endLine;
      EndColumn = endColumn;
    }

    public StatementId Id { get; }
    public int StartLine { get; }
    public int StartColumn { get; }
    public int EndLine { get; }
    public int EndColumn { get; }
  }
}
