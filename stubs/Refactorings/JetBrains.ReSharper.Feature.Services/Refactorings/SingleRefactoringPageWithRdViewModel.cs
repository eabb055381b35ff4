// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.SingleRefactoringPageWithRdViewModel): a page that is one
// front-end page model, which gives the page's title and description. Plain: it keeps the model; committing ends the
// pages.
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class SingleRefactoringPageWithRdViewModel : IRefactoringPage
  {
    public SingleRefactoringPageWithRdViewModel(RdRefactoringPage rdModel)
    {
      RdModel = rdModel;
    }

    public RdRefactoringPage RdModel { get; }

    public string Title => RdModel.Title;
    public string Description => RdModel.Description;
    public IProperty<bool> ContinueEnabled { get; } = new Property<bool>("ContinueEnabled", true);
    public virtual bool DoNotShow => false;

    public virtual bool Initialize(IProgressIndicator progressIndicator) => true;
    public virtual bool RefreshContents(IProgressIndicator progressIndicator) => true;
    public virtual IRefactoringPage Commit(IProgressIndicator progressIndicator) => null;
  }
}
