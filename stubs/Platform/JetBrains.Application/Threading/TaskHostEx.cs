// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks): yielding a build step's
// work to a task of its own.
using System.Threading.Tasks;
using JetBrains.Build.Running;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading.Tasks
{
  public static class TaskHostEx
  {
    /// <summary>Completes on a pool thread, so that the awaiting code goes on as a task of its own; cancelled
    /// when the lifetime has ended.</summary>
    public static Task Yield(this IBuildTaskHost host, Lifetime lifetime) =>
      lifetime.IsAlive ? Task.Run(() => { }) : Task.FromCanceled(new System.Threading.CancellationToken(true));
  }
}
