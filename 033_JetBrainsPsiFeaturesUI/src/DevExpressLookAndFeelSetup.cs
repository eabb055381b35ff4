/*
 * Sets the DevExpress default look and feel once, when the shell creates this component: flat
 * style if themes are enabled, 3D style otherwise.
 */
using DevExpress.LookAndFeel;
using DevExpress.Utils.WXPaint;
using JetBrains.Application;
using JetBrains.Application.Parts;

namespace JetBrains.Psi.Features.UI
{
  [ShellComponent(Requirement = InstantiationRequirement.Instantiate)]
  internal class DevExpressLookAndFeelSetup
  {
    public DevExpressLookAndFeelSetup()
    {
      if (Painter.ThemesEnabled)
        UserLookAndFeel.Default.SetFlatStyle();
      else
        UserLookAndFeel.Default.SetStyle3D(); 
    }
  }
}
