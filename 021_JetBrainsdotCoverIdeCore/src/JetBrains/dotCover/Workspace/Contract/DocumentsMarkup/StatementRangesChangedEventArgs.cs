/*
 * Tells listeners which statements' ranges changed, where a null set means all of them.
 */
using System.Collections.Generic;

namespace JetBrains.dotCover.Workspace.Contract.DocumentsMarkup
{
  public class StatementRangesChangedEventArgs
  {
    /// <summary>
    /// Shared instance with a null set, used to report that every statement changed.
    /// </summary>
    public static readonly StatementRangesChangedEventArgs AllStatementsChanged = new StatementRangesChangedEventArgs(null);

    /// <summary>
    /// Null means every statement.
    /// </summary>
    public StatementRangesChangedEventArgs(IReadOnlySet<StatementId> changedStatements)
    {
      ChangedStatements = changedStatements;
    }

    public IReadOnlySet<StatementId> ChangedStatements { get; }
  }
}
