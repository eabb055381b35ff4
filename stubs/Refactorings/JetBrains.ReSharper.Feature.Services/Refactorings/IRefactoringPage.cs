// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringPage): one
// page of a refactoring's wizard; committing it gives the next page, or null after the last one.
using JetBrains.Application.Progress;
using JetBrains.DataFlow;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringPage
  {
    string Title { get; }
    string Description { get; }
    IProperty<bool> ContinueEnabled { get; }

    /// <summary>A page that needs no input is passed over (committed without being shown).</summary>
    bool DoNotShow { get; }

    bool Initialize(IProgressIndicator progressIndicator);
    bool RefreshContents(IProgressIndicator progressIndicator);

    /// <summary>Takes the page's input; gives the next page, or null after the last one.</summary>
    IRefactoringPage Commit(IProgressIndicator progressIndicator);
  }
}
