// Stand-in for the IDE platform's action bars (JetBrains.UI.SrcView.Actions.Views.ActionComboBox): a WPF combo box in
// a tool bar.
using System.Windows.Controls;

namespace JetBrains.UI.SrcView.Actions.Views
{
  public class ActionComboBox : ComboBox
  {
  }
}
