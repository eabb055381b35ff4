// Stand-in for the IDE platform's task helpers (JetBrains.Application.Threading.Tasks.TaskEx): finished tasks, and
// starting a task the host made.
using System.Threading.Tasks;

namespace JetBrains.Application.Threading.Tasks
{
  public static class TaskEx
  {
    public static Task CompletedTask => Task.CompletedTask;

    public static Task<T> FromResult<T>(T value) => Task.FromResult(value);

    /// <summary>Starts a task the host made; here it runs at once on the calling thread.</summary>
    public static void Start(Task task, ITaskHost taskHost) => task.RunSynchronously(TaskScheduler.Default);
  }
}
