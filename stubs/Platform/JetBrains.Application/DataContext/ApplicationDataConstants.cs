// Stand-in for the IDE platform's data keys (JetBrains.Application.DataContext.ApplicationDataConstants): the screen
// point an action was invoked at, when it was invoked with the mouse.
using JetBrains.Util.dataStructures;

namespace JetBrains.Application.DataContext
{
  public static class ApplicationDataConstants
  {
    public static readonly DataConstant<Boxed<System.Windows.Point>> ScreenPoint = new DataConstant<Boxed<System.Windows.Point>>("ScreenPoint");
  }
}
