// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.TaskThreadAffinity): where a task runs.
namespace JetBrains.Application.Threading
{
  public enum TaskThreadAffinity
  {
    Worker
  }
}
