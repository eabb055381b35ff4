/*
 * Lists the distinct output assembly names of all the solution's projects, reading the project
 * model under a read lock.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.Filtering.Model
{
  [SolutionComponent]
  public class SolutionAssemblyNamesTracker : ISolutionAssemblyNamesTracker
  {
    private readonly ISolution mySolution;
    private readonly IShellLocks myShellLocks;

    public SolutionAssemblyNamesTracker(ISolution solution, IShellLocks shellLocks)
    {
      mySolution = solution;
      myShellLocks = shellLocks;
    }

    public IReadOnlyCollection<string> AssemblyNames
    {
      get
      {
        // Recomputed on every read and returned as a new list; Distinct keeps one entry when
        // several projects share an output name.
        using (myShellLocks.UsingReadLock())
          return mySolution.GetAllProjects().Select(project => project.GetOutputAssemblyName()).Distinct().ToList();
      }
    }
  }
}
