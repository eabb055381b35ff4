// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.InlineParameter.UI.InlineParameterViewModel): the automation of the
// inline-parameter page. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Refactorings.InlineParameter.UI
{
  public class InlineParameterViewModel
  {
  }
}
