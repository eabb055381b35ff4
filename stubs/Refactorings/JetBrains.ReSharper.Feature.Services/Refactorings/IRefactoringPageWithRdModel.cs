// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringPageWithRdModel): a page whose view the platform makes
// for its front-end model.
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringPageWithRdModel : IRefactoringPage
  {
    RdBindableBase RdModel { get; }
  }
}
