// Stand-in for the IDE's Local history (JetBrains.Psi.Features.UIInteractive.Core.LocalHistory, the namespace that
// encloses part 034's local history UI, where its files find these host types without an import): the display of the
// local history window: its brush and the signal to reload its content.
using System.Windows.Media;
using JetBrains.DataFlow;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory
{
  public interface ILocalHistoryDisplay
  {
    Brush ControlBrush { get; }
    ISignal<object> ReloadContents { get; }
  }
}
