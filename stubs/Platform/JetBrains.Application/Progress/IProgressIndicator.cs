// Stand-in for the IDE platform's progress indicator (JetBrains.Application.Progress). Plain.
namespace JetBrains.Application.Progress
{
  public interface IProgressIndicator
  {
  }
}
