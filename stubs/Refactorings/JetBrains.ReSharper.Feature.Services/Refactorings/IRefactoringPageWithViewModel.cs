// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringPageWithViewModel): a page whose view the platform
// makes for its view model.
namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringPageWithViewModel : IRefactoringPage
  {
    object Model { get; }
  }
}
