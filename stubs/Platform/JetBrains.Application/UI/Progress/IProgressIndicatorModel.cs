// Stand-in for the IDE platform's progress (JetBrains.Application.UI.Progress.IProgressIndicatorModel): what a progress
// view shows of a running task, and its cancellation.
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.Progress
{
  public interface IProgressIndicatorModel
  {
    IProperty<double> Fraction { get; }
    IProperty<string> StepName { get; }
    IProperty<bool> IsCanceled { get; }
  }
}
