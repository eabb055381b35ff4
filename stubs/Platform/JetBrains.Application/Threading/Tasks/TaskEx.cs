// Stand-in for the IDE platform's task helpers (JetBrains.Application.Threading.Tasks.TaskEx): finished tasks.
using System.Threading.Tasks;

namespace JetBrains.Application.Threading.Tasks
{
  public static class TaskEx
  {
    public static Task CompletedTask => Task.CompletedTask;

    public static Task<T> FromResult<T>(T value) => Task.FromResult(value);
  }
}
