// Stand-in for the IDE platform's control lifetimes (JetBrains.DataFlow.WinFormsLifetimeEx): the lifetime of a WinForms
// control, which ends when the control is disposed (or when the parent lifetime given ends). Its callers import
// JetBrains.DataFlow (it stood in JetBrains.Application.UI.Controls before part 038).
using System.Windows.Forms;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public static class WinFormsLifetimeEx
  {
    public static Lifetime DefineWinFormsLifetime(this Control control)
    {
      var definition = new LifetimeDefinition();
      control.Disposed += (sender, args) => definition.Terminate();
      return definition.Lifetime;
    }

    public static Lifetime DefineWinFormsLifetime(this Control control, Lifetime parent)
    {
      var definition = new LifetimeDefinition(parent);
      control.Disposed += (sender, args) => definition.Terminate();
      return definition.Lifetime;
    }
  }
}
