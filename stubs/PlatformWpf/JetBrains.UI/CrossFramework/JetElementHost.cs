// Stand-in for the IDE platform's WPF host (JetBrains.UI.CrossFramework.JetElementHost): a WinForms control that
// hosts a WPF element.
using System.Windows;
using System.Windows.Forms.Integration;

namespace JetBrains.UI.CrossFramework
{
  public class JetElementHost : ElementHost
  {
    public JetElementHost(UIElement child)
    {
      Child = child;
    }
  }
}
