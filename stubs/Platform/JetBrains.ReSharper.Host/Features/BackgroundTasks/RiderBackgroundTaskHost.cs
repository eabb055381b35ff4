// Stand-in for the IDE back end's background tasks (JetBrains.ReSharper.Host.Features.BackgroundTasks
// .RiderBackgroundTaskHost): the progress tasks the front end shows, each while its lifetime lives. Plain: it keeps
// the tasks shown now.
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Host.Features.BackgroundTasks
{
  public class RiderBackgroundTaskHost
  {
    private readonly List<RiderBackgroundTaskBuilder> myTasks = new List<RiderBackgroundTaskBuilder>();

    public IReadOnlyList<RiderBackgroundTaskBuilder> Tasks
    {
      get { lock (myTasks) return myTasks.ToArray(); }
    }

    public void AddNewTask(Lifetime lifetime, RiderBackgroundTaskBuilder task) =>
      lifetime.Bracket(() => { lock (myTasks) myTasks.Add(task); }, () => { lock (myTasks) myTasks.Remove(task); });
  }
}
