// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the group of the
// changes of one day.
using System;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public class LocalHistoryByDateGroup
  {
    public LocalHistoryByDateGroup(DateTime date)
    {
      Date = date.Date;
    }

    public DateTime Date { get; }

    public override bool Equals(object obj) => obj is LocalHistoryByDateGroup other && other.Date == Date;
    public override int GetHashCode() => Date.GetHashCode();
    public override string ToString() => Date.ToShortDateString();
  }
}
