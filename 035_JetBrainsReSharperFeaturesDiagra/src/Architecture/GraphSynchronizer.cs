/*
 * Watches solution project-model changes and tells subscribed architecture graph descriptors which
 * projects to rescan. The constructor registers the class as a change provider that depends on the
 * solution for the given lifetime. Execute visits the solution's change delta. For each added or
 * removed project reference or project, it rebinds every subscriber to the solution and queues
 * projects for rescan or removes them. Subscribe and UnSubscribe maintain a plain list of
 * descriptors.
 */
using System.Collections.Generic;
using JetBrains.Application.changes;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture
{
  [SolutionComponent]
  public class GraphSynchronizer : IChangeProvider
  {
    private readonly ISolution mySolution;
    private readonly IList<ArchitectureGraphDescriptor> mySubscribers = new List<ArchitectureGraphDescriptor>();

    public GraphSynchronizer(ChangeManager changeManager, Lifetime lifetime, ISolution solution)
    {
      mySolution = solution;
      changeManager.RegisterChangeProvider(lifetime, this);
      // The dependency on the solution routes its project-model changes into Execute.
      changeManager.AddDependency(this, solution);
      }
    
    public object Execute(IChangeMap changeMap)
    {
      // Returns early when the change map holds no project-model change for this solution.
      var solutionChange = changeMap.GetChange<ProjectModelChange>(mySolution);
      
      if (solutionChange == null)
        return null;
      
      solutionChange.Accept(new RecursiveProjectModelChangeDeltaVisitor(modelChange =>
      {
        // An added or removed reference triggers a rescan of the project that owns the reference,
        // not of the referenced project.
        if (modelChange is ProjectReferenceChange change)
        {
          var reference = change.ProjectToModuleReference;
          if (reference != null)
          {
            if (modelChange.ContainsChangeType(ProjectModelChangeType.ADDED) ||
                modelChange.ContainsChangeType(ProjectModelChangeType.REMOVED))
            {
              foreach (var subscriber in mySubscribers)
              {
                subscriber.RebindToSolution(mySolution);
                subscriber.AddProjectToRescan(reference.OwnerModule);
              }
            }
          }
        }
      }, itemChange =>
      {
        // Handles project-level changes; a change flagged both added and removed first queues the
        // project for rescan and then removes it.
        if ((itemChange as ProjectModelChange).ProjectModelElement is IProject inputProject)
        {
          if (itemChange.ContainsChangeType(ProjectModelChangeType.ADDED))
          {
            foreach (var subscriber in mySubscribers)
            {
              subscriber.RebindToSolution(mySolution);
              subscriber.AddProjectToRescan(inputProject);
            }
          }

          if (itemChange.ContainsChangeType(ProjectModelChangeType.REMOVED))
          {
            foreach (var subscriber in mySubscribers)
            {
              subscriber.RebindToSolution(mySolution);
              {
                subscriber.RemoveProjectToRescan(inputProject);
              }
            }
          }
        }
      }));

      // Returns null whatever changed.
      return null;
    }
    
    /// <summary>
    /// A descriptor subscribed twice receives every notification twice; each UnSubscribe call
    /// removes only one occurrence.
    /// </summary>
    public void Subscribe(ArchitectureGraphDescriptor descriptor)
    {
      mySubscribers.Add(descriptor);
    }


    public void UnSubscribe(ArchitectureGraphDescriptor descriptor)
    {
      mySubscribers.Remove(descriptor);
    }
  }
}
