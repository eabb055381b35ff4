/*
 * Builds a lazily expanded tree model whose single root node wraps the solution. A node's children
 * are computed the first time they are requested, under a read lock. A recursive visitor collects
 * the acceptable projects below a solution or project folder, and each one becomes a child node.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.UI.BindableLinq.Collections;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.TreeModels;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.Psi.Features.UI.SolutionTree
{
  public sealed class SolutionProjectsModel : TreeSimpleModel
  {
    public SolutionProjectsModel([NotNull] ISolution solution)
    {
      // The root has no parent and refers to this model, so every descendant shares the same
      // model.
      RootsUnsorted.Add(new ProjectNode(solution, this, null));
    }

    public sealed class ProjectNode : TreeModelNodeBase
    {
      [NotNull] private readonly IProjectModelElement myElement;
      [CanBeNull] private FakeBindableList<TreeModelNode> myChildren;

      public ProjectNode([NotNull] IProjectModelElement element, [NotNull] TreeModel model, [CanBeNull] TreeModelNode parent)
        : base(model, parent, element)
      {
        myElement = element;
      }

      [NotNull]
      public IProjectModelElement Element
      {
        get { return myElement; }
      }

      public override IBindableCollection<TreeModelNode> ChildrenUnsorted
      {
        get
        {
          // Children are built once and then cached, so later changes to the project model are not
          // reflected in an existing node.
          if (myChildren == null)
          {
            // The read lock is held while the visitor walks the project model.
            using (ReadLockCookie.Create())
            {
              var collector = new ProjectsCollector();
              var solution = myElement as ISolution;
              if (solution != null)
              {
                collector.VisitSolution(solution);
              }

              var projectFolder = myElement as IProjectFolder;
              if (projectFolder != null)
              {
                collector.VisitProjectFolder(projectFolder);
              }
              
              myChildren = new FakeBindableList<TreeModelNode>();
              // Display physical projects first
              foreach (var project in collector.Projects.OrderByDescending(p => p.ProjectProperties.ProjectKind == ProjectKind.PHYSICAL))
              {
                myChildren.Add(new ProjectNode(project, Model, this));
              }
            }
          }

          return myChildren;
        }
      }

      private sealed class ProjectsCollector : RecursiveProjectVisitor
      {
        /// <summary>
        /// Gathers the projects in visit order; only those that ProjectFilter accepts are added.
        /// </summary>
        [NotNull] public readonly List<IProject> Projects = new List<IProject>(); 
        
        public override void VisitProject(IProject project)
        {
          if (ProjectFilter.IsAcceptable(project))
          {
            Projects.Add(project);
          }
        }
      }
    }
  }
}
