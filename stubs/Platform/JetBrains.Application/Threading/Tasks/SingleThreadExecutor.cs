// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.SingleThreadExecutor): a scheduler
// that runs its tasks one at a time, in the order they were queued, on a thread of its own until the lifetime ends.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading.Tasks
{
  public class SingleThreadExecutor : TaskScheduler
  {
    private readonly BlockingCollection<Task> myTasks = new BlockingCollection<Task>();
    private readonly Thread myThread;

    public SingleThreadExecutor(Lifetime lifetime, ITaskHost tasks, string name)
    {
      myThread = new Thread(Run) {Name = name, IsBackground = true};
      myThread.Start();
      lifetime.OnTermination(myTasks.CompleteAdding);
    }

    private void Run()
    {
      foreach (var task in myTasks.GetConsumingEnumerable())
        TryExecuteTask(task);
    }

    protected override void QueueTask(Task task) => myTasks.Add(task);

    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
      Thread.CurrentThread == myThread && !taskWasPreviouslyQueued && TryExecuteTask(task);

    protected override IEnumerable<Task> GetScheduledTasks() => myTasks.ToArray();

    public override int MaximumConcurrencyLevel => 1;
  }
}
