// Stand-in for the IDE platform's solution loading (JetBrains.ProjectModel.Tasks: ISolutionLoadTasksScheduler,
// SolutionLoadTask, SolutionLoadTaskKinds): work run at a stage of loading the solution. Plain: a task runs when the
// host reports the solution loaded, or at once after that.
using System;
using System.Collections.Generic;

namespace JetBrains.ProjectModel.Tasks
{
  public class SolutionLoadTasksScheduler : ISolutionLoadTasksScheduler
  {
    private readonly List<SolutionLoadTask> myTasks = new List<SolutionLoadTask>();
    private bool myLoaded;

    public void EnqueueTask(SolutionLoadTask task)
    {
      lock (myTasks)
      {
        if (!myLoaded)
        {
          myTasks.Add(task);
          return;
        }
      }
      task.Action();
    }

    /// <summary>Runs the queued tasks, those of Done before those of AfterDone.</summary>
    public void OnSolutionLoaded()
    {
      List<SolutionLoadTask> tasks;
      lock (myTasks)
      {
        myLoaded = true;
        tasks = new List<SolutionLoadTask>(myTasks);
        myTasks.Clear();
      }
      tasks.Sort((a, b) => a.Kind.CompareTo(b.Kind));
      foreach (var task in tasks)
        task.Action();
    }
  }
}
