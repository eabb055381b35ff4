// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Feature.Services.Refactorings.RefactoringNotificationModel): the model of the notification that
// a refactoring is available. Plain: it keeps what it is given.
namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class RefactoringNotificationModel
  {
  }
}
