// Stand-in for the IDE platform's menus (JetBrains.UI.ActionSystem.Menu.MnemonicProcessorWinForms): gives the controls
// of a form access keys that don't clash. Plain: the access keys are left as the texts set them.
using System.Windows.Forms;

namespace JetBrains.UI.ActionSystem.Menu
{
  public class MnemonicProcessorWinForms
  {
    public void UpdateMnemonics(Control owner, Control.ControlCollection controls)
    {
    }
  }
}
