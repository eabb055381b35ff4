// Stand-in for the IDE platform's control lifetimes (JetBrains.Application.UI.Controls): the lifetime of a WinForms
// control, which ends when the control is disposed.
using System.Windows.Forms;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Controls
{
  public static class WinFormsLifetimeEx
  {
    public static Lifetime DefineWinFormsLifetime(this Control control)
    {
      var definition = new LifetimeDefinition();
      control.Disposed += (sender, args) => definition.Terminate();
      return definition.Lifetime;
    }
  }
}
