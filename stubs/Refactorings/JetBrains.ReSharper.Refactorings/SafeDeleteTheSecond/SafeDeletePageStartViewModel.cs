// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond.SafeDeletePageStartViewModel): the automation of a safe
// delete's first page, which asks nothing. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond
{
  public class SafeDeletePageStartViewModel : AAutomation
  {
  }
}
