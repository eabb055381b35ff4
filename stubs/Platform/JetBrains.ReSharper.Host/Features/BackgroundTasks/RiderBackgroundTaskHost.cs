// Stand-in for the IDE back end's background tasks (JetBrains.ReSharper.Host.Features.BackgroundTasks:
// RiderBackgroundTaskHost): tasks the front end shows in its status bar while they run.
// Plain: a task is kept while its lifetime lives.
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Host.Features.BackgroundTasks
{
  public class RiderBackgroundTaskHost
  {
    private readonly List<RiderBackgroundTaskBuilder> myTasks = new List<RiderBackgroundTaskBuilder>();

    public void AddNewTask(Lifetime lifetime, RiderBackgroundTaskBuilder task)
    {
      lifetime.Bracket(() => { lock (myTasks) myTasks.Add(task); }, () => { lock (myTasks) myTasks.Remove(task); });
    }

    public IReadOnlyList<RiderBackgroundTaskBuilder> Tasks
    {
      get
      {
        lock (myTasks) return myTasks.ToArray();
      }
    }
  }
}
