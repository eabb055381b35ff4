/*
 * Pairs a statement's id with its text range in a document; ToString joins the id's text and the
 * range's text.
 */
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  public struct StatementTextRange
  {
    public StatementTextRange(StatementId id, TextRange range)
    {
      Id = id;
      Range = range;
    }

    public StatementId Id { get; }
    public TextRange Range { get; }

    public override string ToString() => Id + Range.ToString();
  }
}
