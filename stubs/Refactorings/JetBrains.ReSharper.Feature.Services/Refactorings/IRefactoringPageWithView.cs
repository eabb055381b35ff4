// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringPageWithView): a page that brings its ready view, a
// control of either UI framework.
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringPageWithView : IRefactoringPage
  {
    EitherControl View { get; }
  }
}
