// Stand-in for the IDE platform's progress indicator (JetBrains.Application.Progress): the task's name, its steps
// and whether it was cancelled. Plain: NullProgressIndicator keeps the values and is never cancelled.
namespace JetBrains.Application.Progress
{
  public interface IProgressIndicator
  {
    string TaskName { get; set; }
    string CurrentItemText { get; set; }
    bool IsCanceled { get; }
    void Start(int steps);
    void Advance(double units = 1);
    void Stop();
  }

  public class NullProgressIndicator : IProgressIndicator
  {
    public static readonly IProgressIndicator Instance = new NullProgressIndicator();

    public string TaskName { get; set; }
    public string CurrentItemText { get; set; }
    public bool IsCanceled => false;
    public int Steps { get; private set; }
    public double Done { get; private set; }

    public void Start(int steps) => Steps = steps;
    public void Advance(double units = 1) => Done += units;

    public void Stop()
    {
    }
  }
}
