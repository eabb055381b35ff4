// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the WPF panel that
// chooses the filter of the history. Plain: an empty panel over the filtered history.
using System.Windows.Controls;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public class LocalHistoryFilterPanel : StackPanel
  {
    public LocalHistoryFilterPanel(IFilteredHistory filteredHistory)
    {
      FilteredHistory = filteredHistory;
    }

    public IFilteredHistory FilteredHistory { get; }
  }
}
