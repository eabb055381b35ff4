// Stand-in for the IDE platform's progress (JetBrains.Application.Progress.ProgressIndicator): a progress indicator
// whose fraction, step and cancellation can be watched (IProgressIndicatorModel). Plain: it keeps them.
using JetBrains.DataFlow;

namespace JetBrains.Application.Progress
{
  public class ProgressIndicator : IProgressIndicator, IProgressIndicatorModel
  {
    private int mySteps;
    private double myDone;

    public string TaskName { get; set; }
    public string CurrentItemText { get; set; }
    public IProperty<double> Fraction { get; } = new Property<double>("Fraction", 0);
    public IProperty<string> StepName { get; } = new Property<string>("StepName", "");
    public IProperty<bool> IsCanceled { get; } = new Property<bool>("IsCanceled", false);

    bool IProgressIndicator.IsCanceled => IsCanceled.Value;

    public void Start(int steps)
    {
      mySteps = steps;
      myDone = 0;
    }

    public void Advance(double units = 1)
    {
      myDone += units;
      if (mySteps > 0) Fraction.Value = myDone / mySteps;
    }

    public void Stop()
    {
    }
  }
}
