// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the WPF view shown
// while local history is off. Plain: a text that says so.
using System.Windows.Controls;
using JetBrains.Application.UI.Options.OptionsDialog;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public class LocalHistoryDisabledView : TextBlock
  {
    public LocalHistoryDisabledView(ILocalHistoryDisplay display, OptionsManager optionsManager)
    {
      Text = "Local history is disabled.";
    }
  }
}
