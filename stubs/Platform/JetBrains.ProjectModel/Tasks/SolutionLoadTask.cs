// Stand-in for the IDE platform's solution loading (JetBrains.ProjectModel.Tasks: ISolutionLoadTasksScheduler,
// SolutionLoadTask, SolutionLoadTaskKinds): work run at a stage of loading the solution. Plain: a task runs when the
// host reports the solution loaded, or at once after that.
using System;
using System.Collections.Generic;

namespace JetBrains.ProjectModel.Tasks
{
  public class SolutionLoadTask
  {
    public SolutionLoadTask(string name, SolutionLoadTaskKinds kind, Action action)
    {
      Name = name;
      Kind = kind;
      Action = action;
    }

    public string Name { get; }
    public SolutionLoadTaskKinds Kind { get; }
    public Action Action { get; }
  }
}
