// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings): the base of a refactoring
// page's model, with the page's title and description. Plain: it keeps them.
namespace JetBrains.Rider.Model.Refactorings
{
  public abstract class RdRefactoringPage : RdModelBase
  {
    protected RdRefactoringPage(string title, string description)
    {
      Title = title;
      Description = description;
    }

    public string Title { get; }
    public string Description { get; }
  }
}
