/*
 * Undoable graph action that switches the architecture toolbox between two checked-project lists.
 * Do applies the new list and Undo restores the earlier one, both through SetCheckedProjectsCore
 * on the same toolbox descriptor.
 */
using System.Collections.Generic;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Graph.GraphActions
{
  internal class CheckProjectsGraphAction : IGraphAction
  {
    private readonly List<IProject> myNewCheckedProjects;
    private readonly List<IProject> myPreviouslyCheckedProjects;
    private readonly ArchitectureToolboxDescriptor myArchitectureToolboxDescriptor;
    /// <summary>
    /// This flag affects only Do; Undo always passes true, so undoing raises the event even when
    /// the original change was made silently.
    /// </summary>
    private readonly bool myFireEvent;

    public CheckProjectsGraphAction(List<IProject> newCheckedProjects, List<IProject> previouslyCheckedProjects, ArchitectureToolboxDescriptor architectureToolboxDescriptor, bool fireEvent = true)
    {
      myNewCheckedProjects = newCheckedProjects;
      myPreviouslyCheckedProjects = previouslyCheckedProjects;
      myArchitectureToolboxDescriptor = architectureToolboxDescriptor;
      myFireEvent = fireEvent;
    }

    public void Do()
    {
      myArchitectureToolboxDescriptor.SetCheckedProjectsCore(myNewCheckedProjects, myFireEvent);
    }

    public void Undo()
    {
      myArchitectureToolboxDescriptor.SetCheckedProjectsCore(myPreviouslyCheckedProjects, true);
    }
  }
}
