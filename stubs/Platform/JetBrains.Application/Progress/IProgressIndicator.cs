// Stand-in for the IDE platform's progress indicator (JetBrains.Application.Progress.IProgressIndicator): the task's
// name, its steps and whether it was cancelled.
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
}
