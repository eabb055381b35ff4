using System;
using System.Collections.Generic;
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  /// <summary>
  /// Moves statement ranges along with an edit of their document.
  /// </summary>
  public static class StatementRangesUpdater
  {
    /// <summary>
    /// The edit replaced <paramref name="oldRange"/> by <paramref name="newLength"/> characters. Statements after it
    /// move; a statement holding it stretches or shrinks, and one partly under it keeps its part outside the edit;
    /// these count as changed, unless only white space was inserted into a statement. Statements wholly under a
    /// replaced range are removed. Code typed outside any statement becomes a synthetic statement.
    /// </summary>
    public static void UpdateStatementRangesList(IList<StatementTextRange> sortedStatementRanges, TextRange oldRange, int newLength,
      bool newTextIsEmpty, Func<int> nextSyntheticStatementIndex, ISet<StatementId> changedStatements)
    {
      var delta = newLength - oldRange.Length;
      var insideStatement = false;
      for (var i = sortedStatementRanges.Count - 1; i >= 0; i--)
      {
        var statement = sortedStatementRanges[i];
        var range = statement.Range;
        if (range.EndOffset <= oldRange.StartOffset)
          continue;

        if (range.StartOffset >= oldRange.EndOffset)
        {
          sortedStatementRanges[i] = new StatementTextRange(statement.Id, new TextRange(range.StartOffset + delta, range.EndOffset + delta));
          continue;
        }

        if (oldRange.Length > 0 && oldRange.StartOffset <= range.StartOffset && range.EndOffset <= oldRange.EndOffset)
        {
          sortedStatementRanges.RemoveAt(i);
          changedStatements.Add(statement.Id);
          continue;
        }

        var holdsEdit = range.StartOffset < oldRange.StartOffset && oldRange.EndOffset < range.EndOffset;
        insideStatement |= holdsEdit;
        var start = range.StartOffset < oldRange.StartOffset ? range.StartOffset : oldRange.StartOffset + newLength;
        var end = range.EndOffset > oldRange.EndOffset ? range.EndOffset + delta : oldRange.StartOffset;
        sortedStatementRanges[i] = new StatementTextRange(statement.Id, new TextRange(start, end));
        if (!(holdsEdit && oldRange.Length == 0 && newTextIsEmpty))
          changedStatements.Add(statement.Id);
      }

      if (insideStatement || newTextIsEmpty || newLength == 0)
        return;

      var synthetic = new StatementTextRange(new StatementId(nextSyntheticStatementIndex(), true),
        new TextRange(oldRange.StartOffset, oldRange.StartOffset + newLength));
      var index = 0;
      while (index < sortedStatementRanges.Count && sortedStatementRanges[index].Range.StartOffset < synthetic.Range.StartOffset)
        index++;
      sortedStatementRanges.Insert(index, synthetic);
      changedStatements.Add(synthetic.Id);
    }
  }
}
