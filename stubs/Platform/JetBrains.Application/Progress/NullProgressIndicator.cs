// Stand-in for the IDE platform's progress (JetBrains.Application.Progress.NullProgressIndicator,
// IProgressIndicatorModel): a progress indicator that reports nothing, and the model of a shown progress. Plain.
namespace JetBrains.Application.Progress
{
  public sealed class NullProgressIndicator : IProgressIndicator
  {
    public static IProgressIndicator Create() => new NullProgressIndicator();
  }

  public interface IProgressIndicatorModel
  {
    string Title { get; }
  }
}
