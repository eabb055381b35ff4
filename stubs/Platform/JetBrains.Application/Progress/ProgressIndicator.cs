// Stand-in for the IDE platform's progress (JetBrains.Application.Progress): a progress indicator whose fraction, step
// and cancellation can be watched (IProgressIndicatorModel). Plain: it keeps them.
using JetBrains.Application.UI.Progress;
using JetBrains.DataFlow;

namespace JetBrains.Application.Progress
{
  public class ProgressIndicator : IProgressIndicator, IProgressIndicatorModel
  {
    public IProperty<double> Fraction { get; } = new Property<double>("Fraction", 0);
    public IProperty<string> StepName { get; } = new Property<string>("StepName", "");
    public IProperty<bool> IsCanceled { get; } = new Property<bool>("IsCanceled", false);
  }
}
