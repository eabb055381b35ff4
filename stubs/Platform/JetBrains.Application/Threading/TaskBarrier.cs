// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.Tasks.TaskBarrier): jobs enqueued for a
// lifetime, all finished when the barrier is disposed. Plain: each job runs when it is enqueued, if the lifetime
// lives.
using System;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Reader.API;

namespace JetBrains.Application.Threading.Tasks
{
  public class TaskBarrier : ITaskBarrier
  {
    private readonly Lifetime myLifetime;

    public TaskBarrier(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }

    public void EnqueueJob(Action action, IModuleReferenceResolveContext context = null)
    {
      if (myLifetime.IsAlive) action();
    }

    void ITaskBarrier.EnqueueJob(Action job, object resolveContext) => EnqueueJob(job);

    public void Dispose()
    {
    }
  }
}
