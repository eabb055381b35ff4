// Stand-in for the IDE platform's theming (JetBrains.Application.UI.Components.Theming.ThemeManager): the colour theme
// made from the system colours and the colour fillers given. Plain: the fillers add nothing; the theme is the system's.
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Components.Theming
{
  public class ThemeManager : UITheming
  {
    public ThemeManager(Lifetime lifetime, IThreading threading, ViewableCollection<IThemeColorFiller> fillers)
    {
    }
  }
}
