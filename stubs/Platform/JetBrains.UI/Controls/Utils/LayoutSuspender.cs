// Stand-in for the IDE platform's control helpers (JetBrains.UI.Controls.Utils.LayoutSuspender): suspends a control's
// layout until disposed, then resumes it (performing the layout unless told not to).
using System;
using System.Windows.Forms;

namespace JetBrains.UI.Controls.Utils
{
  public sealed class LayoutSuspender : IDisposable
  {
    private readonly Control myControl;
    private readonly bool myPerformLayout;

    public LayoutSuspender(Control control, bool performLayout = true, bool recursive = false)
    {
      myControl = control;
      myPerformLayout = performLayout;
      control.SuspendLayout();
    }

    public void Dispose() => myControl.ResumeLayout(myPerformLayout);
  }
}
