// Stand-in for the IDE platform's view automation (JetBrains.Application.UI.UIAutomation.AAutomation): the base of a
// view's model.
using JetBrains.Application.UI.Automation;

namespace JetBrains.Application.UI.UIAutomation
{
  public abstract class AAutomation : IAutomation
  {
  }
}
