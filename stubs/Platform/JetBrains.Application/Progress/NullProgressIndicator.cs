// Stand-in for the IDE platform's progress (JetBrains.Application.Progress.NullProgressIndicator,
// IProgressIndicatorModel): a progress indicator that shows nothing, and the model of a shown progress. Plain: it keeps
// the names and is never cancelled.
namespace JetBrains.Application.Progress
{
  public sealed class NullProgressIndicator : IProgressIndicator
  {
    public static readonly IProgressIndicator Instance = new NullProgressIndicator();

    public static IProgressIndicator Create() => new NullProgressIndicator();

    public string TaskName { get; set; }
    public string CurrentItemText { get; set; }
    public bool IsCanceled => false;

    public void Start(int steps)
    {
    }

    public void Advance(double units = 1)
    {
    }

    public void Stop()
    {
    }
  }

  /// <summary>What a progress view shows of a running task, and its cancellation.</summary>
  public interface IProgressIndicatorModel
  {
    JetBrains.DataFlow.IProperty<double> Fraction { get; }
    JetBrains.DataFlow.IProperty<string> StepName { get; }
  }
}
