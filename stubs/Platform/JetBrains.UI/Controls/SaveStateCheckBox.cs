// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.SaveStateCheckBox): a check box that keeps its
// checked state while disabled and shows it again when enabled.
using System.Windows.Forms;

namespace JetBrains.UI.Controls
{
  public class SaveStateCheckBox : CheckBox
  {
    private bool mySavedChecked;

    public void Enable()
    {
      if (Enabled) return;
      Enabled = true;
      Checked = mySavedChecked;
    }

    /// <summary>Disables the box, showing it checked or not as given; its own state is kept for Enable.</summary>
    public void Disable(bool showChecked)
    {
      if (Enabled) mySavedChecked = Checked;
      Enabled = false;
      Checked = showChecked;
    }
  }
}
